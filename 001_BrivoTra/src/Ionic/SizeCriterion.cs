/*
 * Tests a length against Size using Operator. A path is measured with FileInfo.Length and a zip
 * entry by its uncompressed size, and both go through the same switch.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;


namespace Ionic
{
    class SizeCriterion : SelectionCriterion
    {
        internal ComparisonOperator Operator;
        internal Int64 Size;

        /// <summary>
        /// Text is "size ", the operator's description from EnumUtil, a space and the number.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("size ")
                .Append(EnumUtil.GetDescription(Operator))
                .Append(" ")
                .Append(Size.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the path is not an existing file.
        /// </summary>
        internal override bool Evaluate(string filename)
        {
            var fi = new FileInfo(filename);
            return _Evaluate(fi.Length);
        }

        /// <summary>
        /// Example: with Size 1024, GreaterThan rejects a 1024-byte file and GreaterThanOrEqualTo
        /// accepts it; an operator value outside the six cases throws ArgumentException.
        /// </summary>
        private bool _Evaluate(Int64 Length)
        {
            bool result;
            switch (Operator)
            {
                case ComparisonOperator.GreaterThanOrEqualTo:
                    result = Length >= Size;
                    break;
                case ComparisonOperator.GreaterThan:
                    result = Length > Size;
                    break;
                case ComparisonOperator.LesserThanOrEqualTo:
                    result = Length <= Size;
                    break;
                case ComparisonOperator.LesserThan:
                    result = Length < Size;
                    break;
                case ComparisonOperator.EqualTo:
                    result = Length == Size;
                    break;
                case ComparisonOperator.NotEqualTo:
                    result = Length != Size;
                    break;
                default:
                    throw new ArgumentException("Operator");
            }

            return result;
        }

        internal override bool Evaluate(ZipEntry entry)
        {
            return _Evaluate(entry.UncompressedSize);
        }
    }
}
