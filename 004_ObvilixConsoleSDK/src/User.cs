/*
 * Names a task owner; the virtual Clone copies the name into a new object through the protected
 * copy constructor.
 */
using System ;
using System.Runtime.Serialization ;

namespace Obvilix.Console.SDK
{
	[Serializable]
	[KnownType(typeof(LoadinUser))]
	public class User
	{
		public string Name { get; set; }
		public User ( String username ){
			Name = username;
		}
		protected User(User src) {
			Name = src.Name;
		}

		public virtual User Clone () {
			return new User ( this );
		}

		public override string ToString ()
		{
			return Name;
		}

	}
}
