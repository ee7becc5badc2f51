using System;

namespace Obvilix.Console.SDK {
	/// <summary>
	/// Unique action handle.
	/// 
	/// Private constructor.
	/// </summary>
	[Serializable]
	public sealed class ActionId {
        /// <summary>
        /// The string used to split the product scope and 
        /// action ID when that ID is composed of both parts.
        /// </summary>
        private static char g_normalizeSeparatorChar = ':';

        /// <summary/>
        private Obvilix.Console.Common.ProductId m_productId;

		/// <summary/>
		private string m_actionId;

        /// <summary/>
        public Obvilix.Console.Common.ProductId ProductId
        {
            get { return m_productId; }
        }

		/// <summary/>
		private ActionId() {
		}
        
	    /// <summary>
		/// Constructor.
		/// </summary>
		public ActionId(Obvilix.Console.Common.ProductId productId, string actionId) {
            m_productId = productId;
			m_actionId = actionId;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public ActionId(ActionId src) {
            m_productId = src.m_productId;
            m_actionId = src.m_actionId;
		}

		/// <summary>
		/// Overridden Equals.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			else {
				ActionId other = obj as ActionId;
				if (null == other) {
					return false;
				}
				else {
					// A null m_actionId throws here, since Equals is called on it directly.
					return (object.Equals(m_productId, other.m_productId) && 
                                m_actionId.Equals(other.m_actionId));
				}
			}
		}

        /// <summary/>
        public static bool operator ==(ActionId a, ActionId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return a.Equals(b);
        }

        /// <summary/>
        public static bool operator !=(ActionId a, ActionId b)
        {
            return !(a == b);
        }

        /// <summary>
		/// Overridden GetHashCode.
		/// </summary>
		public override int GetHashCode() {
			// The OR combines the two hashes; a null product id adds nothing, matching Equals
			// treating two null product ids as equal.
			return (object.ReferenceEquals(m_productId, null) ? 0 : m_productId.GetHashCode()) | m_actionId.GetHashCode();
		}

		/// <summary>
		/// Overrriden toString.
		/// </summary>
		/// <returns>The action portion of the ID.</returns>
		public override string ToString() {
			return ToString(false);
		}

		/// <summary>
		/// Converts this instance to a string.
		/// </summary>
		/// <param name="bNormalized">If true, returns &lt;prodId&gt;g_normalizeSeparatorChar&lt;actionId&gt;,
		/// else, returns actionId.</param>
		/// <returns>The ID as either the action portion, or normalized.</returns>
		public string ToString(bool bNormalized) {
			if (bNormalized) {
                // For example product "P" and action "Reboot" give "P:Reboot", which Parse splits
                // back apart.
                if (object.ReferenceEquals(m_productId, null)) {
                    return m_actionId;
                }
                return m_productId.ToString() + g_normalizeSeparatorChar + m_actionId;
			}
			else {
				return m_actionId;
			}
		}

		/// <summary>
		/// Parses a string into an action ID.
		/// </summary>
		/// <param name="actionIdString">A normalized string composed of both a product ID and an action ID.</param>
		/// <returns>The ActionID portion of the passed-in string.</returns>
		public static ActionId Parse(string actionIdString) {
			ActionId actionId = null;

            // With no separator the whole string is the action part and the product id is null.
            if (actionIdString.Contains(g_normalizeSeparatorChar.ToString()))
            {    
                string[] actionIdstringParts = actionIdString.Split(new char[] { g_normalizeSeparatorChar });
                // More than one separator gives null, as does a null string throwing first at
                // Contains.
                if (actionIdstringParts.Length == 2)
                {
                    actionId = new ActionId(Obvilix.Console.Common.ProductId.Parse(actionIdstringParts[0]),
                                            actionIdstringParts[1]);
                }
            }
            else
            {
                actionId = new ActionId(null, actionIdString);
            }

            return actionId;
		}

        public static char NormalizeSeparatorChar
        {
            get { return ActionId.g_normalizeSeparatorChar; }
        }
	}
}
