/*
 * Concrete recipient whose ToString yields "address,name,hash-of-class". CreateCommandline joins
 * these strings with ';' in the external program's "/r=" argument.
 */
using System.Linq;
using System.Text;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Common
{
    public class EmailRecipientImpl : EmailRecipient
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RecipientAddress);
            sb.Append(",");
            sb.Append(RecipientName);
            sb.Append(",");
            sb.Append(ERecipientClass.GetHashCode().ToString());
            return sb.ToString();
        }
    }
}
