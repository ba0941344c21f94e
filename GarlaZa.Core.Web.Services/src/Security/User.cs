/*
 * Carries a user's profile across the security web service as XML, separate from the security
 * module's IUser. SecurityService.AddUser reads one sent by a client to fill a new IUser, and
 * SecurityService.ConvertUser builds one from an IUser for replies. It holds plain fields only,
 * and nothing here checks names, cultures or passwords; those rules belong to the code that
 * consumes the object.
 */
using System.Xml.Serialization;
using System;

namespace GarlaZa.Core.Web.Services.Security {
	/// <summary>
	/// A Garlaza users.
	/// </summary>
	/// <seealso cref="IUser"/>
	[XmlRoot(Namespace="http://vendor.example/GarlaZa/Security")]
	public class User {
		/// <summary>
		/// -1 marks a user not yet stored, as set by the public constructor that takes no id;
		/// ConvertUser fills in the stored id.
		/// </summary>
		private int m_id;
		private string m_userName;
		/// <summary>
		/// Null in every object returned by SecurityService, because ConvertUser passes null; only
		/// inbound objects carry a value, which AddUser copies to the new user.
		/// </summary>
		private string m_password;
		private string m_givenName;
		private string m_surName;
		private string m_email;
		/// <summary>
		/// A culture name as text: replies hold a two-letter language such as "de", while AddUser
		/// accepts any name that CultureInfo can parse.
		/// </summary>
		private string m_culture;
		/// <summary>
		/// Serialized with DataType "date", so only the date part goes over the wire and any time
		/// of day is dropped.
		/// </summary>
		private DateTime m_birthDate;

		/// <summary>
		/// Creates a new, empty instance of <see cref="User"/>.
		/// </summary>
		public User() : base() {

		}

		/// <summary>
		/// Creates a new user.
		/// </summary>
		/// <param name="userName">The username that this user should have.</param>
		/// <param name="password">The password that this user should have. Can first be set by <seealso cref="IUser.SetPassword"/> if neccessary.</param>
		/// <param name="email">The emailadress associated with this user.</param>
		/// <param name="givenName">The users given name.</param>
		/// <param name="surName">The users family name.</param>
		/// <param name="culture">The preferred culture of the user.</param>
		/// <param name="birthDate">The birthdate of the user.</param>
		public User(string userName, string password, string email, string givenName, string surName, string culture, DateTime birthDate) : this(-1, userName, password, email, givenName, surName, culture, birthDate) {
		}

		/// <summary>
		/// Creates a new instance of <see cref="User"/>.
		/// </summary>
		/// <param name="userName">The username that this user should have.</param>
		/// <param name="password">The password that this user should have. Can first be set by <seealso cref="IUser.SetPassword"/> if neccessary.</param>
		/// <param name="email">The emailadress associated with this user.</param>
		/// <param name="givenName">The users given name.</param>
		/// <param name="surName">The users family name.</param>
		/// <param name="culture">The preferred culture of the user.</param>
		/// <param name="birthDate">The birthdate of the user.</param>
		/// <param name="id">The unique ID of the user within the Database if it exists, else -1.</param>
		internal User(int id, string userName, string password, string email, string givenName, string surName, string culture, DateTime birthDate) : base() {
			// Values are stored as given, with no checks, so null strings stay null.
			m_id = id;
			m_userName = userName;
			m_password = password;
			m_email = email;
			m_givenName = givenName;
			m_surName = surName;
			m_culture = culture;
			m_birthDate = birthDate;
		}

		/// <summary>
		/// Gets or sets the unique ID of the user within the Database if it exists, else -1.
		/// </summary>
		[XmlElement(DataType="int", IsNullable=false)]
		public int ID {
			get {
				return m_id;
			}
			set {
				// Setting this on an object sent to AddUser has no effect, because AddUser does
				// not read it.
				m_id = value;
			}
		}	

		/// <summary>
		/// Gets or sets the users username.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string UserName {
			get {
				return m_userName;
			}
			set {
				m_userName = value;
			}
		}	

		/// <summary>
		/// Gets or sets the users password.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string Password {
			get {
				return m_password;
			}
			set {
				m_password = value;
			}
		}	
			
		/// <summary>
		/// Gets or sets the emailadress for the user.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string EMail {
			get {
				return m_email;
			}
			set {
				m_email = value;
			}
		}	

		/// <summary>
		/// Gets or sets the users given name.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string GivenName {
			get {
				return m_givenName;
			}
			set {
				m_givenName = value;
			}
		}	

		/// <summary>
		/// Gets or sets the surname (last name) of the user.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string SurName {
			get {
				return m_surName;
			}
			set {
				m_surName = value;
			}
		}	

		/// <summary>
		/// Gets or sets the culture name of the user.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string Culture {
			get {
				return m_culture;
			}
			set {
				// No check is made that the value names a real culture; a bad name only fails
				// later, when AddUser builds a CultureInfo from it.
				m_culture = value;
			}
		}	

		/// <summary>
		/// Gets or sets the birthdate of the user.
		/// </summary>
		[XmlElement(DataType="date", IsNullable=false)]
		public DateTime BirthDate {
			get {
				return m_birthDate;
			}
			set {
				m_birthDate = value;
			}
		}	
	}
}
