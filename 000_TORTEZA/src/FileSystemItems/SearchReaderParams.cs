/*
 * Carries the inputs of a folder search and the date field that the search filters on. The values
 * are set once in the constructor and can only be read afterwards.
 */
using System;
using System.Collections.Generic;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// What a search looks for and in which folders.
    /// </summary>
    public class SearchReaderParams
    {
        /// <summary>
        /// Stores each argument exactly as given, with no checks, so From and To are kept even when
        /// filterType is SEARCH_FILTER_NONE.
        /// </summary>
        public SearchReaderParams(List<Object> foldersToSearch, String textToSearch, SearchFilterType filterType, DateTime from, DateTime to)
        {
            FoldersToSearch = foldersToSearch;
            TextToSearch = textToSearch;
            FilterType = filterType;
            From = from;
            To = to;
        }

        public List<Object> FoldersToSearch { get; }
        public DateTime From { get; }
        public DateTime To { get; }
        public SearchFilterType FilterType { get; }
        public String TextToSearch { get; }
    }

    public enum SearchFilterType
    {
        SEARCH_FILTER_NONE,
        SEARCH_FILTER_CREATED_DATE,
        SEARCH_FILTER_MODIFIED_DATE,
        SEARCH_FILTER_LAST_ACCESS_DATE
    }
}
