/*
 * Abstract base for password codecs: subclasses report a PasswordProviderFormat, turn plaintext
 * into bytes and back, and check plaintext against stored bytes. Each instance holds an integer ID
 * that is fixed at construction.
 */
namespace GarlaZa.Core.Modules.Security
{
	[System.Serializable()]
	public abstract class PasswordProvider
	{
		
		#region Member-Variablen

		private int m_id;

		#endregion

		#region Abstrakte Eigenschaften und Methoden

		public abstract PasswordProviderFormat PasswordFormat
		{
			get;
		}

		#region Verschlüsselung

		public abstract byte[] EncryptPassword(string plaintext);

		public abstract string DecryptPassword(byte[] ciphertext);

		public abstract bool ValidatePassword(byte[] ciphertext, string plaintext);

		#endregion

		#endregion

		#region Virtuelle Eigenschaften und Methoden

		protected internal virtual int ID
		{
			get { return m_id; }
		}

		#endregion

		#region Konstruktoren

		protected PasswordProvider(int id)
		{
			m_id = id;
		}

		protected PasswordProvider()
		{
			// The parameterless constructor leaves ID at -1.
			m_id = -1;
		}

		#endregion

		public virtual string TypeName
		{
			// Builds the type's full name plus its assembly's simple name, e.g. "Ns.MyProvider,
			// MyAssembly", a form that Type.GetType can resolve.
			get { return string.Format("{0}, {1}", this.GetType().FullName, this.GetType().Assembly.GetName().Name); }
		}
	}
}
