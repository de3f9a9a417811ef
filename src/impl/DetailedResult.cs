/*
 * Holds an immutable result: an integer code where 0 means success, plus text, source, category
 * and subcategory strings. Results come from the shared SUCCESS and FAIL instances, from
 * Fail(code), from the explicit constructors, or from a ResultCode whose outcome is mapped to an
 * integer. isFailure and ToString look only at the code to decide between success and failure.
 */
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl {
    internal sealed class DetailedResult {
        private const int ERROR_NONE = 0;
        private const int ERROR_UNKNOWN = -1;

        /// <summary>
        /// Both shared instances go through the code-only constructor chain. SUCCESS therefore has
        /// code 0, empty text, source "local", category "UNCLASSIFIED" and an empty subcategory,
        /// and FAIL is the same with code -1.
        /// </summary>
        internal static readonly DetailedResult SUCCESS = new DetailedResult();
        internal static readonly DetailedResult FAIL = Fail(ERROR_UNKNOWN);

        private readonly int d_resultCode;
        private readonly string d_resultText;
        private readonly string d_source;
        private readonly string d_category;
        private readonly string d_subcategory;

        public static DetailedResult Fail(int resultCode) {
            return new DetailedResult(resultCode);
        }

        private DetailedResult()
            : this(ERROR_NONE) {
        }

        private DetailedResult(int resultCode)
            : this(resultCode, "", "local") {
        }

        public DetailedResult(int resultCode, string resultText, string source)
            : this(resultCode, resultText, source, "UNCLASSIFIED", "") {
        }

        public DetailedResult(int resultCode, string resultText, 
                        string source, string category, string subcategory) {
            d_resultCode        = resultCode;
            d_resultText        = resultText;
            d_source            = source;
            d_category          = category;
            d_subcategory       = subcategory;
        }

        /// <summary>
        /// A successful ResultCode always yields code 0. Otherwise the ResultCode's own numeric
        /// code wins, and result.toInt() is the fallback when none is set. Text, source, category
        /// and subcategory are copied whatever the outcome.
        /// </summary>
        public DetailedResult(ResultCode resultCode) {
            Result result   = resultCode.result();

            if (result == Result.SUCCESS) {
                d_resultCode = ERROR_NONE;
            }
            else {
                int? rc = resultCode.resultCode();
                if (!rc.HasValue) {
                    d_resultCode = result.toInt();
                }
                else {
                    // If a failing ResultCode carries an explicit code of 0, isFailure will report
                    // success, because only the code is tested.
                    d_resultCode = resultCode.resultCode().Value;
                }
            }

            d_resultText        = resultCode.resultText();
            d_source            = resultCode.sourceId();
            d_category          = resultCode.category();
            d_subcategory       = resultCode.subcategory();
        }

        public bool isFailure() {
            return d_resultCode != ERROR_NONE;
        }

        public int resultCode() {
            return d_resultCode;
        }

        public string resultText() {
            return d_resultText;
        }

        public string source() {
            return d_source;
        }

        public string category() {
            return d_category;
        }

        public string subcategory() {
            return d_subcategory;
        }

        public override string ToString() {
            if (!isFailure()) {
                return "OK";
            }
            // For FAIL this gives "-1 (), source local".
            return d_resultCode + " (" + d_resultText + "), source " + d_source;
        }
    }
}
