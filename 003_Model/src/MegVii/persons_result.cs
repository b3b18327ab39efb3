/*
 * Error reply shape: Root holds a list of errors, each with an int status, a numeric error_code, a
 * title, a detail and a Source that holds a pointer string.
 */
using System.Collections.Generic;

namespace Model.MegVii
{
    public class persons_result
    {
        public class Source
        {
            public string pointer { get; set; }
        }

        public class ErrorsItem
        {
            public int status { get; set; }
            public Source source { get; set; }
            public string title { get; set; }
            public string detail { get; set; }
            public int error_code { get; set; }
        }

        public class Root
        {
            public List<ErrorsItem> errors { get; set; }
        }
    }
}
