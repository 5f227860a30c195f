/*
 * Models application users kept in two SQL tables, one for Windows accounts and one for remote
 * accounts that carry a password, and reads per-page access levels from an XML file. A user is
 * loaded by the UserBase constructor, which queries the table picked by the concrete type's UType;
 * IsExist then reports whether a row matched. Update builds an UPDATE keyed on the loaded name, or
 * an INSERT, from three overridable steps that RemoteUser extends with password columns.
 * PagesAccess rebuilds its DataSet from Urls.xml on every lookup and falls back to a "default"
 * row.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Collections;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI.Authentication
{
	/// <summary>
	/// Wraps a short code; the implicit conversions both ways let the short constants and UserType
	/// instances be compared and assigned freely. Local is the same code as Windows.
	/// </summary>
	public class UserType
	{
		public const short Windows = 0;
		public const short Remote = 1;
		public const short Local = Windows;

		private short m_type;

		static public implicit operator short(UserType usertype)
			{ return usertype.m_type; }

		public override string ToString()
		{
			switch (m_type)
			{
				case Windows : return "Windows account";
				// Every code other than Windows, including ones without a constant, gets this
				// label.
				default : return "Wifi-Owl account";
			}
		}

		static public implicit operator UserType(short typeCode)
			{ return new UserType(typeCode); }

		public UserType(short x)
			{ m_type = x; }
	}

	
	public class UserStatus
	{
		public const short Administrator = 0;
		public const short Manager = 1;
		public const short Guest = 2;
		public const short Administration = Administrator;

		private short m_status;

		static public implicit operator short(UserStatus status)
			{ return status.m_status; }

		public override string ToString()
		{
			switch (m_status)
			{
				case Administrator : return "Administrator";
				case Manager : return "Manager";
				default : return "Guest";
			}
		}

		static public implicit operator UserStatus(short statusCode)
			{ return new UserStatus(statusCode); }

		public UserStatus(short x)
			{ m_status = x; }
	}

	public interface IUserly
	{
		string Name { get; set;}
		string LongName { get; set;}
		UserType UType { get; }
		UserStatus status { get; set;}
		bool IsExist { get; }
		void Update(Database db);
		void Delete(Database db);
	}


	public abstract class UserBase : IUserly
	{
		private const int maxNameLength = 25;
		private const int maxLongNameLength = 60;

		private string m_id;
		private string m_name;
		private string m_longName;
		private UserStatus m_status;

		public abstract UserType UType { get; }

		public static IUserly getUser(string name, UserType type, Database db)
		{
			// UserType defines no ==, so type is converted to short and compared by value; any
			// code other than 0 yields a RemoteUser.
			if (type == UserType.Windows)
                return new WindowsUser(name, db);
			else
                return new RemoteUser(name, db);
		}

		public static IUserly newUser(UserType type)
		{
			if (type == UserType.Windows)
				return new WindowsUser();
			else
				return new RemoteUser();
		}

		public static void DeleteUser(string name, UserType type, Database db)
		{
			string sqls = "DELETE " + GetUserTableName(type) + " WHERE name=@name";
			SqlCommand cm = db.createCommand();
			cm.CommandText = sqls;
			// A null name is bound as "", so no row is deleted unless one has an empty name.
			cm.Parameters.Add("@name", SqlDbType.NVarChar).Value = name == null ? "" : name;
			cm.ExecuteNonQuery();
		}

		public static ArrayList enumUserNames(UserType type, Database db)
		{
			ArrayList ret = new ArrayList(); ;
			string sqls =  "SELECT name FROM " + GetUserTableName(type);
			SqlDataReader dr = db.executeReader(sqls);
			// Names come back in reader order, as strings in an untyped ArrayList.
			while (dr.Read())
				ret.Add((string)dr["name"]);
			dr.Close();
			return ret;
		}

		protected static string GetUserTableName(UserType type)
		{
			if (type == UserType.Windows ) 
				return "drwifi_winusers";
			else
				return "drwifi_users";
		}

		public UserBase()
		{
			m_id = "";
			m_name = "";
			m_longName = "";
			m_status = UserStatus.Guest;
		}

		public UserBase(string name, Database db, bool isRemote)
		{
			string sqls;
			// Remote lookups upper-case both sides, making them case-insensitive; Windows lookups
			// compare the name as given.
			if (isRemote)
				sqls = "SELECT * FROM " + TableName + " WHERE UPPER(name)=@name";
			else
				sqls = "SELECT * FROM " + TableName + " WHERE name=@name";
			SqlCommand cm = db.createCommand();
			cm.CommandText = sqls;
			cm.Parameters.Add("@name", SqlDbType.NVarChar).Value = isRemote ? name.ToUpper() : name;
			SqlDataReader dr = cm.ExecuteReader();
            if (dr.Read())
			{
                // When no row matches, the name, long name and status keep their default null
                // values, not the "" and Guest that the parameterless constructor sets.
                ParseReader(dr);
				// m_id keeps the name as loaded and is the key for later UPDATE and DELETE, so
				// renaming works: load "Alice", set Name to "Bob", and Update runs SET name='Bob'
				// WHERE name='Alice'.
				m_id = m_name;
			}
			else
				m_id = "";
			dr.Close();
		}


		protected virtual void ParseReader(SqlDataReader dr)
		{
			m_name = (string)dr["name"];
			m_longName = (string)dr["longname"];
			// The column must hold a smallint; it is unboxed to short and converted to UserStatus
			// implicitly.
			m_status = (UserStatus)(short)dr["accessLevel"];
		}

		public string Name
			{ set { m_name = value; } get { return m_name; } }
		public string LongName
			{ set { m_longName = value; } get { return m_longName; } }
		public bool IsExist
			{ get { return m_id.Length != 0; } }
		public UserStatus status
			{ set { m_status = value; } get { return m_status; } }

		/// <summary>
		/// UType is virtual and is read during the base constructor; each override returns a
		/// constant, so the right table is used there.
		/// </summary>
		protected string TableName { get { return GetUserTableName(UType); } }


		protected virtual string UpdateSqlPrepare()
		{
			// Only placeholder {2} is filled; name and long name are bound as @name and @longname
			// by AddParameters. For a Manager this gives "accessLevel = 1".
			string fmt = "name = @name, longname = @longname, accessLevel = {2}";
			return string.Format(fmt, m_name, m_longName, (short)m_status);
	
		}

		protected virtual void InsertSqlPrepare
			(out string fields, out string values)
		{
			fields = "name, longname, accessLevel";
			values = "@name, @longname, " + (short)m_status;
		}

		/// <summary>
		/// Must add every parameter that UpdateSqlPrepare and InsertSqlPrepare reference; an
		/// override that adds a placeholder has to add its parameter here too.
		/// </summary>
		protected virtual void AddParameters(SqlCommand cm)
		{
			cm.Parameters.Add("@name", SqlDbType.NVarChar).Value = m_name == null ? "" : m_name;
			cm.Parameters.Add("@longname", SqlDbType.NVarChar).Value = m_longName == null ? "" : m_longName;
		}

		public void Update(Database db)
		{
			// Create and execute sql command
			string sqls = "";
			// IsExist is read twice, once to choose the statement and once to bind @id, which only
			// the UPDATE text uses.
			if (IsExist)
				sqls = "UPDATE " + TableName + " SET " + UpdateSqlPrepare()
					+ " WHERE name=@id";
			else
			{
				string fields, values;
				InsertSqlPrepare(out fields, out values);
				sqls = "INSERT INTO {0} ({1}) VALUES({2})";
				sqls = string.Format(sqls, TableName, fields, values);
			}
			SqlCommand cm = db.createCommand();
			cm.CommandText = sqls;
			AddParameters(cm);
			if (IsExist)
				cm.Parameters.Add("@id", SqlDbType.NVarChar).Value = m_id;
			cm.ExecuteNonQuery();
		}

		public void Delete(Database db)
		{
			// A user that was never loaded from the table has no key, so nothing is deleted.
			if (IsExist)
				DeleteUser(m_id, UType, db);
		}
	}

	public class WindowsUser : UserBase
	{
		public WindowsUser() : base() {}
		public WindowsUser(string name, Database db) : base(name, db, false) {}
		public override UserType UType { get { return UserType.Windows; } }

	}


	public class RemoteUser : UserBase
	{
		private string m_b64Password;
		private bool m_isAllowChgPassword;

		public RemoteUser() : base()
		{
			m_b64Password = "";
			m_isAllowChgPassword = true;
		}
		/// <summary>
		/// Password fields are set only by ParseReader when a row is found.
		/// </summary>
		public RemoteUser(string name, Database db) : base(name, db, true) {}

		protected override void ParseReader(SqlDataReader dr)
		{
			base.ParseReader(dr);
			m_b64Password = (string)dr["password"];
			m_isAllowChgPassword = (bool)dr["allowChgPassword"];
		}

		protected override string UpdateSqlPrepare()
		{
			string ret = base.UpdateSqlPrepare();
			ret += ", password = @password";
			// The flag goes into the SQL as the literal 1 or 0 rather than as a parameter.
			ret += ", allowChgPassword = " + (m_isAllowChgPassword ? "1" : "0");
			return ret;
		}
	
		protected override void InsertSqlPrepare
			(out string fields, out string values)
		{
			base.InsertSqlPrepare(out fields, out values);
			fields += ", password, allowChgPassword";
			values += ", @password";
			values += ", " + (m_isAllowChgPassword ? "1" : "0");
		}

		protected override void AddParameters(SqlCommand cm)
		{
			base.AddParameters(cm);
			cm.Parameters.Add("@password", SqlDbType.NVarChar).Value = m_b64Password == null ? "" : m_b64Password;
		}

		public override UserType UType { get { return UserType.Remote; } }

		public string b64Password
		{
			set { m_b64Password = value; }
			get { return m_b64Password; }
		}

		/// <summary>
		/// Stores a salted PBKDF2 hash as "salt:hash" (both base64); the password itself is not kept.
		/// </summary>
		public string Password
		{
			set
			{
				// A new 16-byte random salt per assignment means the same password stores
				// differently each time; 16 bytes encode to 24 base64 characters and the 32-byte
				// hash to 44, so the stored value is 69 characters.
				byte[] salt = new byte[16];
				new RNGCryptoServiceProvider().GetBytes(salt);
				m_b64Password = Convert.ToBase64String(salt) + ":" + hashPassword(value, salt);
			}
		}

		/// <summary>
		/// A value without a salt is one stored before hashing, the password in base64.
		/// </summary>
		public bool ComparePassword(string password)
		{
			// Base64 output never contains ':', so the first colon cleanly separates salt from
			// hash.
			int sep = m_b64Password.IndexOf(':');
			if (sep < 0)
				return m_b64Password == Convert.ToBase64String((new ASCIIEncoding()).GetBytes(password));
			// The salt is decoded and the candidate hashed again with it; equality of the base64
			// strings means equal derived keys.
			return m_b64Password.Substring(sep + 1) == hashPassword(password, Convert.FromBase64String(m_b64Password.Substring(0, sep)));
		}

		private static string hashPassword(string password, byte[] salt)
		{
			// PBKDF2 via Rfc2898DeriveBytes with 10000 iterations, HMAC-SHA1 by default, producing
			// 32 bytes.
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 10000))
				return Convert.ToBase64String(kdf.GetBytes(32));
		}

		public bool IsAllowChgPassword
		{
			set { m_isAllowChgPassword = value; }
			get { return m_isAllowChgPassword; }
		}
	}

	
	public abstract class PagesAccess
	{
		public static DataSet ReadUrlData()
		{
			DataSet ds = new DataSet();
			string strVal = "";
			short srtVal = 0;



			// The schema is built before ReadXml so the file loads into typed columns, and the
			// primary keys make Rows.Find work on url and pagegroup.
			ds = new DataSet("PagesSecure");
			DataTable t = new DataTable("Urls");

			t.Columns.AddRange(new DataColumn[] {
				new DataColumn("url", strVal.GetType()),	// page url
				new DataColumn("rl", srtVal.GetType()),	// minimum user level for reading
				new DataColumn("wl", srtVal.GetType()),	// nimimum user level for writing
				new DataColumn("isDefault", strVal.GetType())});
			t.Columns["url"].Unique = true;
			t.PrimaryKey = new DataColumn[] {t.Columns["url"]};
			ds.Tables.Add(t);


			t = new DataTable("Defaults");
			t.Columns.AddRange(new DataColumn[] {
				new DataColumn("pagegroup", strVal.GetType()),	// page group/type
				new DataColumn("rl", srtVal.GetType()),	// minimum user level for reading
				new DataColumn("wl", srtVal.GetType()),	//minimum user level for writing
			});
			t.Columns["pagegroup"].Unique = true;
			t.PrimaryKey = new DataColumn[] {t.Columns["pagegroup"]};
			ds.Tables.Add(t);

			try
			{
                ds.ReadXml(HttpRuntime.AppDomainAppPath + "Urls.xml");
			}
			catch (Exception ex)
			{
                Log.writeFailed(LogLevel.LVL_ERR, "Raised exception : " + ex.ToString());
                // On any read failure a single default group requiring Administrator for both
                // reading and writing is added and written back, so the next call finds the file.
                ds.Tables["Defaults"].Rows.Add("default", UserStatus.Administrator, UserStatus.Administrator);
                ds.WriteXml(HttpRuntime.AppDomainAppPath + "Urls.xml");
			}
			return ds;
		}


		public static void GetAccessLevel(string url, out short rl, out short wl)
		{
			rl = 0;
			wl = 0;
			DataSet ds = ReadUrlData();
			DataRow dr;

			// An exact url row wins; otherwise the "default" group row applies.
			dr = ds.Tables["Urls"].Rows.Find(url);
			if (dr == null)
			{
				dr = ds.Tables["Defaults"].Rows.Find("default");
				if (dr == null)
					return;
			}
			
			// The columns are typed Int16, so the unboxing cast to short matches.
			rl = (short)dr["rl"];
			wl = (short)dr["wl"];
		}
	}
}
