#!/usr/bin/env bash
# Makes the disk images the tests read, in the folder given: files/ holds what is put on every volume.
# Needs qemu-utils, fdisk, dosfstools, mtools, exfatprogs, exfat-fuse and ntfs-3g, and root for the loop device.
set -euo pipefail
out=$1
mkdir -p "$out/files" && cd "$out"

printf 'A short note, small enough to stay inside its NTFS record.\n' > "files/Long File Name.txt"
printf 'notes\n%.0s' $(seq 1 700) > files/Notes.txt
head -c 307200 /dev/urandom > files/Big.bin
printf 'to be deleted\n' > files/Gone.txt
printf 'readme\n' > files/ReadMe.txt

mib() { echo $(( $1 * 2048 )); }

fat() { # fat BITS LABEL SIZE_MIB IMAGE SERIAL
    rm -f "$4"; mkfs.vfat -F "$1" -n "$2" -i "$5" -C "$4" $(( $3 * 1024 )) >/dev/null
    mmd -i "$4" ::Docs ::Docs/Sub
    mcopy -i "$4" "files/Long File Name.txt" files/Notes.txt ::Docs/
    mcopy -i "$4" files/Big.bin ::Docs/Sub/
    mcopy -i "$4" files/ReadMe.txt files/Gone.txt ::/
    mdel -i "$4" ::Gone.txt
}

populate() { # populate MOUNTPOINT
    mkdir -p "$1/Docs/Sub"
    cp "files/Long File Name.txt" files/Notes.txt "$1/Docs/"
    cp files/Big.bin "$1/Docs/Sub/"
    cp files/ReadMe.txt files/Gone.txt "$1/"
    sync; rm "$1/Gone.txt"
}

ntfs() { # ntfs LABEL SIZE_MIB IMAGE
    rm -f "$3"; truncate -s "$2M" "$3"; mkfs.ntfs -F -Q -L "$1" "$3" >/dev/null 2>&1
    mkdir -p mnt; ntfs-3g "$3" mnt; populate mnt; umount mnt
}

exfat() { # exfat LABEL SIZE_MIB IMAGE
    rm -f "$3"; truncate -s "$2M" "$3"; mkfs.exfat -L "$1" "$3" >/dev/null
    local loop; loop=$(losetup -f --show "$3")
    mkdir -p mnt; mount.exfat-fuse "$loop" mnt
    # The root's first 4 KiB cluster (128 entries, 3 the volume's) ends with the last name entry of a long name;
    # its second holds Old, whose two folder trees are deleted, and ends with two entries of Docs, which ends in the third.
    for i in $(seq 101 139); do touch "mnt/R$i"; done
    touch "mnt/A longer name, first.txt" "mnt/A longer name, second.txt"
    mkdir -p mnt/Old/Trip1/Photos/Day1 mnt/Old/Trip2/Photos/Day1
    for i in $(seq 140 180); do touch "mnt/R$i"; done
    # Docs starts with Bad.txt, deleted below, and Sub with Frag.bin, whose two clusters have Spacer.txt's between them.
    mkdir -p mnt/Docs; echo bad > mnt/Docs/Bad.txt; mkdir mnt/Docs/Sub
    head -c 4096 files/Big.bin > mnt/Docs/Sub/Frag.bin; sync; echo spacer > mnt/Docs/Sub/Spacer.txt; sync
    tail -c 4096 files/Big.bin >> mnt/Docs/Sub/Frag.bin; cat mnt/Docs/Sub/Frag.bin > files/Frag.bin
    populate mnt
    rm -r mnt/Old/Trip1 mnt/Old/Trip2; touch mnt/Old/a mnt/Old/b; rm mnt/Docs/Bad.txt
    umount mnt; losetup -d "$loop"
    # Bad.txt's deleted entry loses its dates (month 0).
    python3 -c "import sys; b = bytearray(open(sys.argv[1], 'rb').read()); i = b.index('Bad.txt'.encode('utf-16-le')) - 66; b[i + 8:i + 20] = bytes(12); open(sys.argv[1], 'wb').write(b)" "$3"
}

place() { # place IMAGE DISK START_MIB
    dd if="$1" of="$2" bs=1M seek="$3" conv=notrunc status=none
}

# MBR disk: FAT32, NTFS, FAT16 and exFAT, each right after the one before.
fat 32 FAT32VOL 40 fat32.img 1A2B3C4D
# In the FAT32 volume, Docs\Sub and Docs\Long File Name.txt keep no creation date, as systems that keep none write them,
# and ReadMe.txt was last written at 2020-01-01 10:00:30.
python3 - <<'PYTHON'
import struct
b = bytearray(open('fat32.img', 'rb').read())
for name in (b'SUB        ', b'LONGFI~1TXT'):
    b[b.find(name) + 14:b.find(name) + 18] = bytes(4)
struct.pack_into('<HH', b, b.find(b'README  TXT') + 22, 10 << 11 | 30 // 2, 40 << 9 | 1 << 5 | 1)
open('fat32.img', 'wb').write(b)
PYTHON
ntfs NTFSVOL 16 ntfs.img
fat 16 FAT16VOL 16 fat16.img 5E6F7A8B
exfat EXFATVOL 16 exfat.img
truncate -s 96M disk.raw
sfdisk -q disk.raw <<SFDISK
label: dos
start=$(mib 1), size=$(mib 40), type=c
start=$(mib 41), size=$(mib 16), type=7
start=$(mib 57), size=$(mib 16), type=6
start=$(mib 73), size=$(mib 16), type=7
SFDISK
place fat32.img disk.raw 1; place ntfs.img disk.raw 41; place fat16.img disk.raw 57; place exfat.img disk.raw 73
# Bytes in the FAT32 volume's free space that end where the VHDX's fourth 8 MiB block, all zeros, begins,
# and again at the start of the fifth block, which the VHDX file stores right after the third.
head -c 4096 /dev/urandom > files/boundary.bin
dd if=files/boundary.bin of=disk.raw bs=4096 seek=6143 conv=notrunc status=none
dd if=files/boundary.bin of=disk.raw bs=4096 seek=8192 conv=notrunc status=none

# The same disk with the entries of the NTFS and exFAT partitions removed from the MBR.
cp disk.raw lost.raw
sfdisk -q --delete lost.raw 2
sfdisk -q --delete lost.raw 4

# GPT disk: FAT32, NTFS and exFAT, the exFAT volume's root directory at cluster 2 (swapped with its allocation bitmap).
python3 - <<'PYTHON'
import struct
b = bytearray(open('exfat.img', 'rb').read())
fat, heap, root = (struct.unpack_from('<I', b, o)[0] for o in (80, 88, 96))
sector, cluster = 1 << b[108], 1 << (b[108] + b[109])
at = lambda c: heap * sector + (c - 2) * cluster
entry = lambda c: fat * sector + 4 * c
b[at(2):at(3)], b[at(root):at(root + 1)] = b[at(root):at(root + 1)], b[at(2):at(3)]
b[entry(2):entry(3)], b[entry(root):entry(root + 1)] = b[entry(root):entry(root + 1)], b[entry(2):entry(3)]
struct.pack_into('<I', b, 96, 2)
assert b[at(2) + 32] == 0x81  # the bitmap's directory entry, the root's second
struct.pack_into('<I', b, at(2) + 32 + 20, root)
open('exfat2.img', 'wb').write(b)
PYTHON
truncate -s 80M gpt.raw
sfdisk -q gpt.raw <<SFDISK
label: gpt
start=$(mib 1), size=$(mib 40), type=EBD0A0A2-B9E5-4433-87C0-68B6B72699C7, name=First
start=$(mib 41), size=$(mib 16), type=EBD0A0A2-B9E5-4433-87C0-68B6B72699C7, name=Second
start=$(mib 57), size=$(mib 16), type=EBD0A0A2-B9E5-4433-87C0-68B6B72699C7, name=Third
SFDISK
place fat32.img gpt.raw 1; place ntfs.img gpt.raw 41; place exfat2.img gpt.raw 57

# A FAT32 disk whose recycle bin holds a $R file and the $I file that names its original path (at byte 24).
fat 32 RECYCLEVOL 40 recycle.img 2C3D4E5F
python3 - <<'PYTHON'
import struct
path = 'C:\\Users\\me\\Documents\\report.txt'.encode('utf-16-le')
open('files/$IAB12CD.txt', 'wb').write(struct.pack('<qqq', 1, 16, 0) + path.ljust(520, b'\0'))
open('files/$RAB12CD.txt', 'wb').write(b'report contents\n')
PYTHON
mmd -i recycle.img '::$RECYCLE.BIN' '::$RECYCLE.BIN/S-1-5-21-1-1-1-1000'
mcopy -i recycle.img 'files/$IAB12CD.txt' 'files/$RAB12CD.txt' '::$RECYCLE.BIN/S-1-5-21-1-1-1-1000/'
truncate -s 48M recycle.raw
echo "start=$(mib 1), size=$(mib 40), type=c" | sfdisk -q recycle.raw
place recycle.img recycle.raw 1

# A FAT32 disk whose free clusters hold the first MFT records of the NTFS volume above.
mft=$(python3 -c "import struct; b=open('ntfs.img','rb').read(512); print(struct.unpack_from('<q',b,0x30)[0]*struct.unpack_from('<H',b,0x0B)[0]*b[0x0D])")
cp fat32.img crossfat.img
dd if=ntfs.img of=crossfat.img bs=1024 skip=$(( mft / 1024 )) seek=$(( 24 * 1024 )) count=128 conv=notrunc status=none
truncate -s 48M crossfat.raw
echo "start=$(mib 1), size=$(mib 40), type=c" | sfdisk -q crossfat.raw
place crossfat.img crossfat.raw 1

# A disk with no partition table, holding an SQLite database, a BMP picture, two MP3s (the second ending where the disk
# ends) and a RealAudio file at cluster boundaries.
python3 - <<'PYTHON'
import sqlite3, struct
db = sqlite3.connect('files/carved.sqlite')
db.execute('CREATE TABLE t(x TEXT)')
db.executemany('INSERT INTO t VALUES (?)', [('row %d' % i,) for i in range(500)])
db.commit(); db.close()
width, height = 40, 30
pixels = bytes((x * 7 + y * 3) % 256 for y in range(height) for x in range(width * 3))
open('files/carved.bmp', 'wb').write(b'BM' + struct.pack('<IHHI', 54 + len(pixels), 0, 0, 54)
    + struct.pack('<IiiHHIIiiII', 40, width, height, 1, 24, 0, len(pixels), 2835, 2835, 0, 0) + pixels)
# 30 MPEG-1 Layer III frames, 128 kbit/s at 44.1 kHz: 417 bytes each.
open('files/carved.mp3', 'wb').write((b'\xff\xfb\x90\x00' + bytes(413)) * 30)
# 32 MPEG-1 Layer III frames, 128 kbit/s at 48 kHz: 384 bytes each, three clusters in all.
open('files/end.mp3', 'wb').write((b'\xff\xfb\x94\x00' + bytes(380)) * 32)
# A RealAudio file, 3000 bytes as the carver counts them: the big-endian count at 18, plus 27, plus the bytes from 22 up to
# the "lpc" marker, some of whose letters come before it.
open('files/carved.ra', 'wb').write((b'.ra\xfd' + bytes(12) + b'\xea\x60' + struct.pack('>I', 2955) + b'a plain RA header.lpcJ').ljust(3000, b'\0'))
PYTHON
truncate -s 8M raw.raw
dd if=files/carved.sqlite of=raw.raw bs=4096 seek=256 conv=notrunc status=none
dd if=files/carved.bmp of=raw.raw bs=4096 seek=1024 conv=notrunc status=none
dd if=files/carved.mp3 of=raw.raw bs=4096 seek=1536 conv=notrunc status=none
dd if=files/carved.ra of=raw.raw bs=4096 seek=1792 conv=notrunc status=none
dd if=files/end.mp3 of=raw.raw bs=4096 seek=2045 conv=notrunc status=none
# The BMP picture in the free space of the MBR disk's exFAT volume, 12 MiB into it.
dd if=files/carved.bmp of=disk.raw bs=1M seek=85 conv=notrunc status=none

qemu-img convert -f raw -O vhdx disk.raw mbr-dynamic.vhdx
qemu-img create -q -f vhdx -o subformat=fixed mbr-fixed.vhdx 96M # all blocks in order, as a fixed VHDX is laid out
qemu-img convert -n -f raw -O vhdx disk.raw mbr-fixed.vhdx
qemu-img convert -f raw -O vpc disk.raw mbr-dynamic.vhd
qemu-img convert -f raw -O vpc -o subformat=fixed disk.raw mbr-fixed.vhd
qemu-img convert -f raw -O vhdx lost.raw lost.vhdx
qemu-img convert -f raw -O vpc lost.raw lost.vhd
qemu-img convert -f raw -O vhdx gpt.raw gpt.vhdx
qemu-img convert -f raw -O vpc gpt.raw gpt.vhd
qemu-img convert -f raw -O vhdx recycle.raw recycle.vhdx
qemu-img convert -f raw -O vhdx crossfat.raw crossfat.vhdx
qemu-img convert -f raw -O vhdx raw.raw raw.vhdx
qemu-img convert -f raw -O vpc raw.raw raw.vhd
rm -rf mnt ./*.img ./*.raw
