/*
 * Checks SysReader on an 8-byte temporary file: a read inside the file, a read clamped at the end,
 * and a read at the end that fails. The finally removes the file even when an assertion fails.
 */
using System.IO;
using PrinoVex.IO;
using Xunit;

namespace Security.Tests
{
    public class SysReaderTests
    {
        [Fact]
        public void ReadsARangeInsideTheFileAndNothingPastItsEnd()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                using (SysReader reader = new SysReader(path))
                {
                    Assert.True(reader.Open());
                    Assert.Equal(8, reader.GetLength());

                    Assert.True(reader.Read(out byte[] inside, 2, 4));
                    Assert.Equal(new byte[] { 3, 4, 5, 6 }, inside);

                    // Offset 6 leaves only 2 of the 4 requested bytes.
                    Assert.True(reader.Read(out byte[] tail, 6, 4));
                    Assert.Equal(new byte[] { 7, 8 }, tail);

                    // An offset equal to the length is past the last byte.
                    Assert.False(reader.Read(out byte[] past, 8, 4));
                    Assert.Empty(past);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
