/*
 * Tests whether a path or zip entry is a directory ('D') or a file ('F'); EqualTo keeps the
 * result, and any other operator inverts it.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace Ionic
{
    internal class TypeCriterion : SelectionCriterion
    {
        /// <summary>
        /// Stays '\0' until AttributeString is set, and the Evaluate methods treat that like 'F'.
        /// </summary>
        private char ObjectType;
        
        internal ComparisonOperator Operator;

        internal string AttributeString
        {
            get { return ObjectType.ToString(); }
            set
            {
                if (value.Length != 1 || (value[0] != 'D' && value[0] != 'F'))
                    throw new ArgumentException("Specify a single character: either D or F");

                ObjectType = value[0];
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("type ")
                .Append(EnumUtil.GetDescription(Operator))
                .Append(" ")
                .Append(AttributeString);
            return sb.ToString();
        }

        /// <summary>
        /// A path that does not exist gives false for both types, so it passes under NotEqualTo.
        /// </summary>
        internal override bool Evaluate(string filename)
        {
            bool result = (ObjectType == 'D') ? Directory.Exists(filename) : File.Exists(filename);
            if (Operator != ComparisonOperator.EqualTo)
                result = !result;

            return result;
        }

        internal override bool Evaluate(ZipEntry entry)
        {
            bool result = (ObjectType == 'D') ? entry.IsDirectory : !entry.IsDirectory;
            if (Operator != ComparisonOperator.EqualTo)
                result = !result;

            return result;
        }
    }

}
