/*
 * Holds string constants, each starting with a colon, that name request keywords such as indexing,
 * searching, loading a DLL and creating an instance.
 */
using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Has no instance members; callers read these constants through the class name.
    /// </summary>
    public class ClientRequest
    {
        //predefined keywords often used within the messaging items
        public const String INDEX = ":INDEX";
        public const String RESET = ":ResetVariables";
        public const String LOAD_DLL = ":LoadDll";
        public const String SEARCH = ":Search";
        public const String CREATE = ":CreateInstance";
        public const String IS_INSTANTIATED = ":IsSearchObjectInstantiated";
        public const String GETLIST_OF_FIELDS = ":GetListOfFieldsForIndexing";
        public const String GETLIST_FROM_XML = ":GetDllNameAndCategoryFromXmlFile";
        public const String PARAMS = ":PARAMS";
    }
}
