/*
 * Immutable outcome record carrying an integer code plus text, source, category and subcategory,
 * where a code of 0 means success and any other code means failure. It can be built from raw
 * values, through the Fail factory, or from a message-layer ResultCode.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

    internal sealed class DetailedResult
    {
        /// <summary>
        /// Through the constructor chain this is code 0, text "", source "local", category
        /// "UNCLASSIFIED" and subcategory "".
        /// </summary>
        internal static readonly DetailedResult SUCCESS = new DetailedResult();
        /// <summary>
        /// Same chained defaults as SUCCESS, but with code -1.
        /// </summary>
        internal static readonly DetailedResult FAIL = Fail(-1); /* Generic failure default code */

        private readonly int d_resultCode;
        private readonly string d_resultText;
        private readonly string d_source;
        private readonly string d_category;
        private readonly string d_subcategory;

        public static DetailedResult Fail(int resultCode)
        {
            return new DetailedResult(resultCode);
        }

        private DetailedResult()
            : this(0)
        {
        }

        private DetailedResult(int resultCode)
            : this(resultCode, "", "local")
        {
        }

        public DetailedResult(int resultCode, string resultText, string source)
            :this(resultCode, resultText, source, "UNCLASSIFIED", "")
        {
        }

        public DetailedResult(int resultCode, string resultText, string source, string category, string subcategory = "")
        {
            d_resultCode = resultCode;
            d_resultText = resultText;
            d_source = source;
            d_category = category;
            d_subcategory = subcategory;
        }

        public DetailedResult(ResultCode resultCode)
        {
            Result result = resultCode.result();
            // A reference comparison: only the exact Result.SUCCESS instance maps to code 0,
            // whatever explicit code the ResultCode carries; otherwise an explicit code wins,
            // falling back to result.toInt().
            if ((object)Result.SUCCESS == (object)result)
            {
                d_resultCode = 0;
            }
            else if (!resultCode.resultCode().HasValue)
            {
                d_resultCode = result.toInt();
            }
            else
            {
                d_resultCode = resultCode.resultCode().Value;
            }

            d_resultText = resultCode.resultText();
            d_source = resultCode.sourceId();
            d_category = resultCode.category();
            d_subcategory = resultCode.subcategory();
        }

        public bool isFailure()
        {
             // Decided by the code alone, so any constructor given 0 produces a success whatever
             // its text or source.
             return 0 != d_resultCode;
        }

        public int resultCode()
        {
            return d_resultCode;
        }

        public string resultText()
        {
             return d_resultText;
        }

        public string source()
        {
            return d_source;
        }

        public string category()
        {
            return d_category;
        }

        public string subcategory()
        {
            return d_subcategory;
        }

        public override string ToString()
        {
            if (isFailure())
            {
                 // For FAIL this gives "-1 (), source local", since its text is empty.
                 return d_resultCode + " (" + d_resultText + "), source " + d_source;
            }
             return "OK";
        }

    }
}
