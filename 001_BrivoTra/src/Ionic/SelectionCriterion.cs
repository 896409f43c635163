/*
 * Abstract pass-or-fail test for a file system path or a zip entry; each subclass supplies both
 * checks.
 */
using Ionic.Zip;


namespace Ionic
{
    abstract class SelectionCriterion
    {
        internal abstract bool Evaluate(string filename);
        internal abstract bool Evaluate(ZipEntry entry);

        internal virtual bool Verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Calls are dropped unless the SelectorTrace symbol is defined, and the body is empty
        /// anyway.
        /// </summary>
        [System.Diagnostics.Conditional("SelectorTrace")]
        protected static void CriterionTrace(string format, params object[] args)
        {
        }
    }


}
