/*
 * Imports member accounts into a DotNetNuke portal from an LDAP directory or a SQL Server query.
 * Callers set the properties and then take one of two paths. ImportLDAPUsers calls Reset for each
 * directory entry, fills the field properties with values and calls CreateUserDataFromProperties.
 * Otherwise a caller uses GetConnection and GetReader and calls CreateUser for each record, where
 * the same properties hold column names instead. Both paths check for an existing username, create
 * the user through UserController, may send mail, and append outcomes to a log under ModulePath.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.DirectoryServices;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Mail;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;

namespace ZalneLix.ExtSrcMembershipImportLogic
{
    /// <summary>
    /// Main logic for import
    /// </summary>
    public class ImportLogic
    {
        #region Constructors
        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="modPath"></param>
        public ImportLogic(string modPath)
        {
            // Kept as the prefix of the log file path; WriteStringToFile joins it to the file name
            // by plain concatenation, so it needs a trailing directory separator.
            this.modulePath = modPath;
        }
        #endregion

        #region Enum attributes

        /// <summary>
        /// Type of source for information
        /// </summary>
        public enum DatabaseSource
        {
            /// <summary>
            /// GetConnection returns null for this value.
            /// </summary>
            None,
            /// <summary>
            /// The only source GetConnection can build, as a SqlConnection from ConnectionString.
            /// </summary>
            MSSQLServer
        }

        /// <summary>
        /// Type of LDAP sourece password saving 
        /// </summary>
        public enum LDAPPasswordMode
        {
            /// <summary>
            /// Used only by CreateUserDataFromProperties: the password becomes FirstName, an
            /// underscore and LastName, so "Ann" and "Lee" give "Ann_Lee". As the first member it
            /// is also the value PassMode holds when never set.
            /// </summary>
            FirstnameLastName,
            /// <summary>
            /// Used only by CreateUserDataFromProperties: an eight-character GeneratePass value,
            /// after which a mail goes to the new user on a successful create.
            /// </summary>
            Random
        }

        /// <summary>
        /// Type of duplicate import
        /// </summary>
        public enum DuplicatesImportType
        {
            /// <summary>
            /// Numbering starts at 1, so an unset DuplicatesType is 0 and matches none of these.
            /// CreateUser then returns -1 for an existing user without writing a log line.
            /// </summary>
            DoNotImport = 1,
            /// <summary>
            /// CreateUser logs the existing user's mapped details and returns -2 without creating
            /// anything.
            /// </summary>
            ExportToFile,
            /// <summary>
            /// CreateUser appends UsernameSufix to every imported username, whether or not it
            /// already exists, and so never skips a record as a duplicate.
            /// </summary>
            ImportWithSuffix
        }
        #endregion

        #region Private attributes
        /// <summary>
        /// Import of log file name
        /// </summary>
        private const string exceptionFileName = "exceptions.txt";
        /// <summary>
        /// Encrypts passwords read from a record in getPasswordFromRecord.
        /// </summary>
        private DotNetNuke.Security.PortalSecurity objSecurity = new PortalSecurity();
        /// <summary>
        /// Read from the request items when the object is built; without a current HTTP context
        /// this initializer throws. The mail sender address, the registration type and the
        /// encryption key all come from here.
        /// </summary>
        private DotNetNuke.Entities.Portals.PortalSettings _portalSettings = ((DotNetNuke.Entities.Portals.PortalSettings)HttpContext.Current.Items["PortalSettings"]);
        #endregion

        #region Private properties
        /// <summary>
        /// Connection string - source of import
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Sql command
        /// </summary>
        private string sqlCommand;

        /// <summary>
        /// Source of import
        /// </summary>
        private string databaseSourceType;

        /// <summary>
        /// Local record file
        /// </summary>
        private string localResourceFile;

        /// <summary>
        /// Path of external source  
        /// </summary>
        private string modulePath;

        /// <summary>
        /// Import from portal with input ID
        /// </summary>
        private int portalId;

        /// <summary>
        /// Field - username
        /// </summary>
        private string userName;

        /// <summary>
        /// Field - firstname
        /// </summary>
        private string firstName;

        /// <summary>
        /// Field - lastname
        /// </summary>
        private string lastName;

        /// <summary>
        /// Field - password
        /// </summary>
        private string password;

        /// <summary>
        /// Field - city
        /// </summary>
        private string city;

        /// <summary>
        /// Field -zip
        /// </summary>
        private string zip;

        /// <summary>
        /// Field - country
        /// </summary>
        private string country;

        /// <summary>
        /// Field - phone
        /// </summary>
        private string phone;

        /// <summary>
        /// Field - cell phone
        /// </summary>
        private string cell;

        /// <summary>
        /// Field - Email
        /// </summary>
        private string email;

        /// <summary>
        /// Field - IM ID
        /// </summary>
        private string im;

        /// <summary>
        /// Field - unit
        /// </summary>
        private string unit;

        /// <summary>
        /// Field - region
        /// </summary>
        private string region;

        /// <summary>
        /// Field - fax number
        /// </summary>
        private string fax;

        /// <summary>
        /// Field - street
        /// </summary>
        private string street;

        /// <summary>
        /// Field - web site
        /// </summary>
        private string webSite;

        /// <summary>
        /// Field - locale
        /// </summary>
        private string locale;

        /// <summary>
        /// Field - time zone
        /// </summary>
        private string timeZone;

        /// <summary>
        /// Import extra - password sufix
        /// </summary>
        private string passwordSufix;

        /// <summary>
        /// Import LDAP - password mode
        /// </summary>
        private LDAPPasswordMode passMode;

        /// <summary>
        /// Import - activate random password
        /// </summary>
        private bool isRandomPassword;

        /// <summary>
        /// Import - additional DNN roles
        /// </summary>
        private string additionalRolesXML;

        /// <summary>
        /// Import - authorize new user ? 
        /// </summary>
        private bool authorizedOnOff;

        /// <summary>
        /// Field - username sufix
        /// </summary>
        private string usernameSufix;

        /// <summary>
        /// Type of duplicates import
        /// </summary>
        private DuplicatesImportType duplicatesType;

        /// <summary>
        /// Import - send notification to new member 
        /// </summary>
        private bool sendUserNotification = false;
        #endregion

        #region Public Properties

        /// <summary>
        /// Import - send notification to new member 
        /// </summary>
        public bool SendUserNotification
        {
            // Checked only by CreateUser; the LDAP path sends its mail based on PassMode alone.
            get { return sendUserNotification; }
            set { sendUserNotification = value; }
        }

        /// <summary>
        /// Connection string - source of import
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            // Used only when GetConnection is asked for MSSQLServer.
            set { connectionString = value; }
        }

        /// <summary>
        /// Import - sql command
        /// </summary>
        public string SqlCommand
        {
            get { return sqlCommand; }
            // Executed as plain text by GetReader.
            set { sqlCommand = value; }
        }

        /// <summary>
        /// Import - type of extrnal database source
        /// </summary>
        public string DatabaseSourceType
        {
            get { return databaseSourceType; }
            set { databaseSourceType = value; }
        }

        /// <summary>
        /// Import - localize file path
        /// </summary>
        public string LocalResourceFile
        {
            get { return localResourceFile; }
            set { localResourceFile = value; }
        }

        /// <summary>
        /// Import - path of module
        /// </summary>
        public string ModulePath
        {
            get { return modulePath; }
            set { modulePath = value; }
        }

        /// <summary>
        /// Import - destinated portal id
        /// </summary>
        public int PortalId
        {
            get { return portalId; }
            // ImportLDAPUsers overwrites this with its portal argument. Both creation methods and
            // AddUserToSelectedRoles read it for lookups, creation and role membership.
            set { portalId = value; }
        }

        /// <summary>
        /// Field - user name
        /// </summary>
        public string UserName
        {
            // In CreateUser this names the reader column holding the username, as the other field
            // properties through WebSite name their columns. In the LDAP path it holds the
            // username itself. An empty value leaves the username blank.
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Field - first nem
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        /// <summary>
        /// Field - last name
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        /// <summary>
        /// Field - password
        /// </summary>
        public string Password
        {
            get { return password; }
            // Names the password column for CreateUser; when empty, getPasswordFromRecord returns
            // an empty password. Reset clears it, and the LDAP path never sets it.
            set { password = value; }
        }

        /// <summary>
        /// Field - city
        /// </summary>
        public string City
        {
            get { return city; }
            set { city = value; }
        }

        /// <summary>
        /// Field - zip code
        /// </summary>
        public string Zip
        {
            get { return zip; }
            set { zip = value; }
        }

        /// <summary>
        /// Field - country
        /// </summary>
        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        /// <summary>
        /// Field - phone number
        /// </summary>
        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        /// <summary>
        /// Field - cell phone number
        /// </summary>
        public string Cell
        {
            get { return cell; }
            set { cell = value; }
        }

        /// <summary>
        /// Field - email
        /// </summary>
        public string Email
        {
            get { return email; }
            // Copied to both Membership.Email and Email; that address receives any notification
            // mail after a create.
            set { email = value; }
        }

        /// <summary>
        /// Field - IM ID
        /// </summary>
        public string Im
        {
            get { return im; }
            set { im = value; }
        }

        /// <summary>
        /// Field - unit
        /// </summary>
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        /// <summary>
        /// Field - region
        /// </summary>
        public string Region
        {
            get { return region; }
            set { region = value; }
        }

        /// <summary>
        /// Field - fax number
        /// </summary>
        public string Fax
        {
            get { return fax; }
            set { fax = value; }
        }

        /// <summary>
        /// Field - street
        /// </summary>
        public string Street
        {
            get { return street; }
            set { street = value; }
        }

        /// <summary>
        /// Field - web site
        /// </summary>
        public string WebSite
        {
            get { return webSite; }
            set { webSite = value; }
        }

        /// <summary>
        /// Field - locale
        /// </summary>
        public string Locale
        {
            get { return locale; }
            // Unlike the field properties above, CreateUser applies this directly as the preferred
            // locale rather than as a column name, and Reset leaves it unchanged.
            set { locale = value; }
        }

        /// <summary>
        /// Field - time zone
        /// </summary>
        public string TimeZone
        {
            get { return timeZone; }
            // Applied directly in both paths through int.Parse, so a non-numeric value throws
            // FormatException before any lookup or create. Reset leaves it unchanged.
            set { timeZone = value; }
        }

        /// <summary>
        /// Import extra - password sufix
        /// </summary>
        public string PasswordSufix
        {
            get { return passwordSufix; }
            // Appended once, trimmed, to a record password shorter than the membership minimum. If
            // it is null, such passwords end in the "Invalid password" exception.
            set { passwordSufix = value; }
        }

        /// <summary>
        /// Import LDAP - mode of password writing
        /// </summary>
        public LDAPPasswordMode PassMode
        {
            get { return passMode; }
            set { passMode = value; }
        }

        /// <summary>
        /// Import - is valid random password
        /// </summary>
        public bool IsRandomPassword
        {
            get { return isRandomPassword; }
            set { isRandomPassword = value; }
        }

        /// <summary>
        /// Import - XML of additional DNN RoleIDs
        /// </summary>
        public string AdditionalRolesXML
        {
            get { return additionalRolesXML; }
            // XML read into a DataSet by AddUserToSelectedRoles; each row of its first table needs
            // a ROLEID column.
            set { additionalRolesXML = value; }
        }

        /// <summary>
        /// Import - authorized on/off
        /// </summary>
        public bool AuthorizedOnOff
        {
            get { return authorizedOnOff; }
            // Becomes Membership.Approved in CreateUser; the LDAP path always approves regardless
            // of this value.
            set { authorizedOnOff = value; }
        }

        /// <summary>
        /// Import username sufix
        /// </summary>
        public string UsernameSufix
        {
            get { return usernameSufix; }
            // Appended to every username in CreateUser when DuplicatesType is ImportWithSuffix.
            set { usernameSufix = value; }
        }

        /// <summary>
        /// Type of duplicates import
        /// </summary>
        public DuplicatesImportType DuplicatesType
        {
            get { return duplicatesType; }
            set { duplicatesType = value; }
        }
        #endregion

        #region private methods for LDAP service

        /// <summary>
        /// Get property of LDAP
        /// </summary>
        /// <param name="searchResult"></param>
        /// <param name="PropertyName"></param>
        /// <returns></returns>
        protected string GetProperty(SearchResult searchResult, string PropertyName)
        {
            // Returns only the first value of a possibly multi-valued attribute. An absent
            // attribute yields an empty string, which the creation methods treat as not set.
            if (searchResult.Properties.Contains(PropertyName))
            {
                return searchResult.Properties[PropertyName][0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region Import private methods

        /// <summary>
        /// Import LDAP user into DNN
        /// </summary>
        /// <param name="DomainName">domain name</param>
        /// <param name="DomainUserName">administrator login</param>
        /// <param name="DomainUserPassword">administrator password</param>
        /// <param name="myPortalID">destination portlet</param>
        /// <returns></returns>
        public int ImportLDAPUsers(string DomainName, string DomainUserName, string DomainUserPassword, int myPortalID)
        {
            // Counts only entries for which CreateUserDataFromProperties returned a positive user
            // id; existing users and failed creates are not counted.
            int ImportCount = 0;
            PortalId = myPortalID;

            DirectoryEntry rootDirectory = null;
            // Explicit credentials are used only when both the login and the password are
            // non-empty; otherwise the DirectoryEntry is built without them.
            if (DomainUserName != null && DomainUserName.Length > 0 && DomainUserPassword != null && DomainUserPassword.Length > 0)
                rootDirectory = new DirectoryEntry("LDAP://" + DomainName, DomainUserName, DomainUserPassword);
            else
                rootDirectory = new DirectoryEntry("LDAP://" + DomainName);

            DirectorySearcher ds = new DirectorySearcher(rootDirectory);

            // Every object of class user under the domain root is imported in turn.
            ds.Filter = "(objectClass=user)";

            foreach (SearchResult userObject in ds.FindAll())
            {
                // Clears the previous entry's values so that an attribute missing here does not
                // carry over from the last user.
                Reset();

                // Prefers the account name and falls back to the common name when the entry has
                // none.
                if (userObject.Properties.Contains("samAccountName") && userObject.Properties["samAccountName"] != null)
                    UserName = GetProperty(userObject, "samaccountname");
                else
                    UserName = GetProperty(userObject, "cn");

                FirstName = GetProperty(userObject, "givenName");
                LastName = GetProperty(userObject, "sn");

                // Only these directory attributes are mapped; Unit, Region, Im, WebSite and
                // Password keep the empty values set by Reset.
                Street = GetProperty(userObject, "homePostalAddress");
                City = GetProperty(userObject, "l");
                Country = GetProperty(userObject, "co");
                Zip = GetProperty(userObject, "postalCode");

                Phone = GetProperty(userObject, "telephoneNumber");
                Cell = GetProperty(userObject, "mobile");
                Fax = GetProperty(userObject, "facsimileTelephoneNumber");
                Email = GetProperty(userObject, "mail");

                if (CreateUserDataFromProperties() > 0)
                {
                    ImportCount++;
                }
            }

            return ImportCount;
        }

        /// <summary>
        /// Generate random password of given length
        /// </summary>
        /// <param name="myLength"></param>
        /// <returns></returns>
        public static string GeneratePass(int myLength)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < myLength; i++)
            {
                // Each character first picks one of three classes with equal chance, then a code
                // within it. Since GetSecureRandom excludes its upper bound, 48 to 57 give the
                // digits, 97 to 122 lowercase and 65 to 90 uppercase letters. A length of 0 gives
                // an empty string.
                switch (ESMDITools.GetSecureRandom(0, 3))
                {
                    case 0:
                        sb.Append(Convert.ToChar(ESMDITools.GetSecureRandom(48, 58)));
                        break;
                    case 1:
                        sb.Append(Convert.ToChar(ESMDITools.GetSecureRandom(97, 123)));
                        break;
                    case 2:
                        sb.Append(Convert.ToChar(ESMDITools.GetSecureRandom(65, 91)));
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Create user into DNN according to properites
        /// </summary>
        /// <returns></returns>
        public int CreateUserDataFromProperties()
        {
            // Treats the field properties as literal values, as set by ImportLDAPUsers. Each is
            // copied only when non-empty, so unmapped profile fields keep their initial values.
            UserInfo objUser = new UserInfo();
            objUser.Profile.InitialiseProfile(portalId);
            objUser.PortalID = portalId;

            if (FirstName != null && FirstName.Length > 0)
            {
                objUser.Profile.FirstName = FirstName;
                objUser.FirstName = FirstName;
            }

            if (LastName != null && LastName.Length > 0)
            {
                objUser.Profile.LastName = LastName;
                objUser.LastName = LastName;
            }

            if (Street != null && Street.Length > 0)
                objUser.Profile.Street = Street;

            if (City != null && City.Length > 0)
                objUser.Profile.City = City;

            if (Zip != null && Zip.Length > 0)
                objUser.Profile.PostalCode = Zip;

            if (Country != null && Country.Length > 0)
                objUser.Profile.Country = Country;

            if (Phone != null && Phone.Length > 0)
                objUser.Profile.Telephone = Phone;

            if (Email != null && Email.Length > 0)
            {
                objUser.Membership.Email = Email;
                objUser.Email = Email;
            }

            // An empty UserName leaves the username and display name empty, and the existence
            // check below then looks up an empty name.
            string username = string.Empty;
            if (UserName != null && UserName.Length > 0)
            {
                username = UserName;
                objUser.Membership.Username = username;
                objUser.Username = username;
            }

            //DisplayName has to have a value else -> During a request to portal module, the following exception was thrown: 
            // System.NullReferenceException: Object reference not set to an instance of an object. --->
            // System.NullReferenceException: Object reference not set to an instance of an object.
            objUser.DisplayName = username;

            if (PassMode == LDAPPasswordMode.Random)
            {
                objUser.Membership.Password = GeneratePass(8);
            }
            else if (PassMode == LDAPPasswordMode.FirstnameLastName)
            {
                objUser.Membership.Password = FirstName + "_" + LastName;
            }

            // LDAP imports are always approved, whatever AuthorizedOnOff holds, and get no
            // affiliate.
            objUser.Membership.Approved = true;
            objUser.AffiliateID = -1;

            if (Cell != null && Cell.Length > 0)
                objUser.Profile.Cell = Cell;

            if (Unit != null && Unit.Length > 0)
                objUser.Profile.Unit = Unit;

            if (Region != null && Region.Length > 0)
                objUser.Profile.Region = Region;

            if (Fax != null && Fax.Length > 0)
                objUser.Profile.Fax = Fax;

            if (Im != null && Im.Length > 0)
                objUser.Profile.IM = Im;

            if (WebSite != null && WebSite.Length > 0)
                objUser.Profile.Website = WebSite;


            objUser.IsSuperUser = false;

            if (Locale != null && Locale.Length > 0)
                objUser.Profile.PreferredLocale = Locale;

            // int.Parse throws FormatException on a non-numeric TimeZone, which ends this user and
            // the ImportLDAPUsers loop that called it.
            if (TimeZone != null && TimeZone.Length > 0)
                objUser.Profile.TimeZone = int.Parse(TimeZone);

            string RetVal = string.Empty;

            int UserId = -1;
            DotNetNuke.Security.Membership.UserCreateStatus createStatus;

            // An existing username is only logged; nothing is updated and -1 is returned.
            UserInfo doesUserExist = UserController.GetUserByName(portalId, username);
            if (doesUserExist != null)
            {
                addUserImportDescription(string.Format("Info  -> User: \"{0}\" already exist!", username));
            }
            else
            {
                createStatus = UserController.CreateUser(ref objUser);
                // The status text is kept only for the failure log line below.
                if (createStatus != UserCreateStatus.Success)
                    RetVal = UserController.GetUserCreateStatus(createStatus);
                UserId = objUser.UserID;

                // Success is judged by the assigned UserID rather than by createStatus, so any
                // positive id counts as added.
                if (UserId > 0)
                {
                    addUserImportDescription(string.Format("Info  -> User: \"{0}\" succesfull added", username));

                    // Only in Random mode is a mail sent, using the portal's password reminder
                    // subject and body, from the portal address to the new user's email. The send
                    // is logged afterwards.
                    if (PassMode == LDAPPasswordMode.Random)
                    {
                        Mail.SendMail(_portalSettings.Email, objUser.Membership.Email, "",
                                 DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_PASSWORD_REMINDER_SUBJECT", objUser),
                                 DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_PASSWORD_REMINDER_BODY", objUser), "", "", "", "", "", "");

                        addUserImportDescription(string.Format("Info  -> E-Mail to \"{0}\" was sent", objUser.Membership.Email));
                    }
                }
                else
                {
                    // The log line carries the text GetUserCreateStatus returned for the failed
                    // status.
                    addUserImportDescription(string.Format("Info  -> User: \"{0}\" - error during create: " + RetVal, username));
                }
            }

            return UserId;
        }

        /// <summary>
        /// New user creation 
        /// </summary>
        /// <param name="drUser"></param>
        /// <param name="useRandomPassword">random password</param>
        /// <returns></returns>
        public int CreateUser(IDataReader drUser, bool useRandomPassword)
        {
            // Field properties here name columns of the current record, so City set to "Town"
            // copies drUser["Town"]. Empty properties skip that field.
            UserInfo objUser = new UserInfo();
            objUser.Profile.InitialiseProfile(portalId);
            objUser.PortalID = portalId;

            if (FirstName != null && FirstName.Length > 0)
            {
                objUser.Profile.FirstName = drUser[FirstName].ToString();
                objUser.FirstName = drUser[FirstName].ToString();
            }

            if (LastName != null && LastName.Length > 0)
            {
                objUser.Profile.LastName = drUser[LastName].ToString();
                objUser.LastName = drUser[LastName].ToString();
            }

            if (Street != null && Street.Length > 0)
                objUser.Profile.Street = drUser[Street].ToString();

            if (City != null && City.Length > 0)
                objUser.Profile.City = drUser[City].ToString();

            if (Zip != null && Zip.Length > 0)
                objUser.Profile.PostalCode = drUser[Zip].ToString();

            if (Country != null && Country.Length > 0)
                objUser.Profile.Country = drUser[Country].ToString();

            if (Phone != null && Phone.Length > 0)
                objUser.Profile.Telephone = drUser[Phone].ToString();

            if (Email != null && Email.Length > 0)
            {
                objUser.Membership.Email = drUser[Email].ToString();
                objUser.Email = drUser[Email].ToString();
            }

            string username = string.Empty;
            if (UserName != null && UserName.Length > 0)
            {
                username = drUser[UserName].ToString();
                objUser.Membership.Username = username;
                objUser.Username = username;
            }

            // A record password goes through getPasswordFromRecord, which lengthens short ones and
            // encrypts them; the random password is digits only and used as is.
            if (!useRandomPassword)
                objUser.Membership.Password = getPasswordFromRecord(drUser);
            else
                objUser.Membership.Password = ESMDITools.GetRandomPassword();

            //valid users into site if set to default
            objUser.Membership.Approved = authorizedOnOff;
            objUser.AffiliateID = -1;

            objUser.DisplayName = username;
            //avoid strange exception of display name = null
            if ((Cell != null) && (Cell.Length > 0))
                objUser.Profile.Cell = drUser[Cell].ToString();

            if ((Unit != null) && (Unit.Length > 0))
                objUser.Profile.Unit = drUser[Unit].ToString();

            if ((Region != null) && (Region.Length > 0))
                objUser.Profile.Region = drUser[Region].ToString();

            if ((Fax != null) && (Fax.Length > 0))
                objUser.Profile.Fax = drUser[Fax].ToString();

            if ((Im != null) && (Im.Length > 0))
                objUser.Profile.IM = drUser[Im].ToString();

            if ((WebSite != null) && (WebSite.Length > 0))
                objUser.Profile.Website = drUser[WebSite].ToString();

            objUser.IsSuperUser = false;

            // Locale and TimeZone are applied as literal values rather than read from the record,
            // so every imported user gets the same ones.
            if ((Locale != null) && (Locale.Length > 0))
                objUser.Profile.PreferredLocale = Locale;

            if ((TimeZone != null) && (TimeZone.Length > 0)) 
                objUser.Profile.TimeZone = int.Parse(TimeZone);

            int UserId = -1;

            // Duplicates are detected by the unsuffixed username taken from the record.
            UserInfo doesUserExist = UserController.GetUserByName(portalId, username);
            // Takes the duplicate branch for an existing user unless suffixing is on; with
            // ImportWithSuffix even existing users go on to the create branch.
            if ((doesUserExist != null) && (DuplicatesType != DuplicatesImportType.ImportWithSuffix))
            {
                switch (DuplicatesType)
                {
                    case DuplicatesImportType.ExportToFile:
                        // Writes the mapped details of the record that was not imported, with the
                        // password masked.
                        SaveUserInfoToFile(objUser, true);
                        addUserImportDescription(string.Format("Info  -> User: \"{0}\" already exist!", username));
                        // -2 marks a skipped duplicate, distinct from -1 for a failed create.
                        return -2;
                    case DuplicatesImportType.DoNotImport:
                        return -2;
                }
            }
            else
            {
                //User doesn't already exist, or we want to import it with a suffix.
                SaveUserInfoToFile(objUser, false);
                // The suffix is added after the existence check and after the details were logged.
                // The log shows the plain username, so "ann" with suffix "_x" is created as
                // "ann_x" while DisplayName stays "ann".
                if (DuplicatesType == DuplicatesImportType.ImportWithSuffix)
                {
                    objUser.Username = objUser.Username + UsernameSufix;
                    objUser.Membership.Username = objUser.Membership.Username + UsernameSufix;
                }

                DotNetNuke.Security.Membership.UserCreateStatus createStatus = UserController.CreateUser(ref objUser);
                string RetVal = "";

                // Every create status is logged, success included.
                WriteStringWithDateToFile("CreateStatus for user : " + objUser.Username + " is: " + createStatus.ToString());

                if (createStatus != UserCreateStatus.Success)
                    RetVal = UserController.GetUserCreateStatus(createStatus);
                UserId = objUser.UserID;

                if (UserId > 0)
                {
                    // Roles are added as soon as a positive id exists; an exception there
                    // propagates before any mail or the success log line.
                    AddUserToSelectedRoles(UserId);

                    if (sendUserNotification) {
                        // The message follows the portal's registration type. Verified
                        // registration reuses the public texts, and any other type sends nothing.
                        switch (_portalSettings.UserRegistration)
                        {
                            case (int)Globals.PortalRegistrationType.PrivateRegistration:
                                Mail.SendMail(_portalSettings.Email, objUser.Membership.Email, "",
                                         DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PRIVATE_SUBJECT", objUser),
                                         DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PRIVATE_BODY", objUser), "", "", "", "", "", "");
                                break;
                            case (int)Globals.PortalRegistrationType.PublicRegistration:
                                Mail.SendMail(_portalSettings.Email, objUser.Membership.Email, "",
                                    DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PUBLIC_SUBJECT", objUser),
                                    DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PUBLIC_BODY", objUser), "", "", "", "", "", "");
                                break;
                            case (int)Globals.PortalRegistrationType.VerifiedRegistration:
                                Mail.SendMail(_portalSettings.Email, objUser.Membership.Email, "",
                                    DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PUBLIC_SUBJECT", objUser),
                                    DotNetNuke.Services.Localization.Localization.GetSystemMessage(_portalSettings, "EMAIL_USER_REGISTRATION_PUBLIC_BODY", objUser), "", "", "", "", "", "");
                                break;
                        }
                    }
                    addUserImportDescription(string.Format("Info  -> User: \"{0}\" succesfull added", username));

                    return UserId;
                }

                // Reached when no positive id came back; the UserId left by CreateUser is returned
                // below.
                addUserImportDescription(string.Format("Info  -> User: \"{0}\" - error during create: " + RetVal, username));
            }

            return UserId;
        }

        /// <summary>
        /// Set combobox with cached data
        /// </summary>
        /// <param name="ddl"></param>
        /// <param name="data"></param>
        public void SetDataForList(DropDownList ddl, DataTable data)
        {
            // Expects a table with a ColumnName column, whose values are sorted and shown as the
            // list entries.
            data.DefaultView.Sort = "ColumnName";
            ddl.DataSource = data.DefaultView;
            ddl.DataTextField = "ColumnName";
            ddl.DataBind();

            // The first entry has an empty value. The creation methods skip any field whose
            // mapping is empty, so choosing it leaves that field out.
            ddl.Items.Insert(0, new ListItem("<" + DotNetNuke.Services.Localization.Localization.GetString("Not_Specified",
                DotNetNuke.Services.Localization.Localization.SharedResourceFile) + ">", ""));
        }

        /// <summary>
        /// Wtite description into import log file
        /// </summary>
        /// <param name="description"></param>
        private void addUserImportDescription(string description)
        {
            WriteStringWithDateToFile(description);
        }

        /// <summary>
        /// Is password valid according to membership setting
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool isPasswordValid(string password)
        {
            // Only length is checked against the provider's minimum; with a minimum of 7, "abc"
            // fails and "abcdefg" passes.
            if (password.Length < MembershipProviderConfig.MinPasswordLength)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Get user password from data record
        /// </summary>
        /// <param name="drUser"></param>
        /// <returns></returns>
        private string getPasswordFromRecord(IDataReader drUser)
        {
            try
            {
                //retrieve paassword 
                if (Password != null && Password.Length > 0)
                {
                    // With a minimum of 7, "abc" and suffix " 1234 " become "abc1234". The suffix
                    // is added only once, so a result that is still too short is kept as it is.
                    string pwd = drUser[Password].ToString();
                    //eventually add suffix for valid password
                    if ( !isPasswordValid(pwd) )
                         pwd += PasswordSufix.Trim();
                    
                    // The password is encrypted with the host EncryptionKey before it is placed on
                    // the membership record.
                    return objSecurity.Encrypt(_portalSettings.HostSettings["EncryptionKey"].ToString(), pwd);
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                // Any failure above, from a missing column, a null suffix or a missing key,
                // surfaces as this one exception in place of the original.
                throw new Exception("Invalid password");
            }
        }

        /// <summary>
        /// Procedure for writing into log file
        /// </summary>
        /// <param name="Value"></param>
        public void WriteStringWithDateToFile(string Value)
        {
            // Prefixes the local time, day first, to each log entry.
            WriteStringToFile(DateTime.Now.ToString("dd.MM.yyyy hh:mm:ss") + " : " + Value);
        }

        /// <summary>
        /// Write into output log file
        /// </summary>
        /// <param name="Value"></param>
        public void WriteStringToFile(string Value)
        {
            WriteStringToFile(Value, ModulePath);
        }

        public void WriteStringToFile(string Value, string modulePath)
        {
            // Each entry becomes one line ending in a comma; multi-line values from
            // SaveUserInfoToFile keep their inner line breaks.
            string StrPath = modulePath + exceptionFileName;
            StreamWriter objWsw = null;
            // The file is created on the first write and appended to afterwards.
            if (!File.Exists(StrPath))
            {
                objWsw = File.CreateText(StrPath);
                objWsw.WriteLine(Value + ",");
            }
            else
            {
                objWsw = File.AppendText(StrPath);
                objWsw.WriteLine(Value + ",");
            }
            objWsw.Close();
        }

        /// <summary>
        /// Reset of all properties / data fields
        /// </summary>
        public void Reset()
        {
            // Clears only the per-record fields; Locale, TimeZone, suffixes, modes and connection
            // settings persist between records.
            userName = string.Empty;
            firstName = string.Empty;
            lastName = string.Empty;
            password = string.Empty;
            city = string.Empty;
            zip = string.Empty;
            country = string.Empty;
            phone = string.Empty;
            cell = string.Empty;
            email = string.Empty;
            im = string.Empty;
            unit = string.Empty;
            region = string.Empty;
            fax = string.Empty;
            street = string.Empty;
            webSite = string.Empty;
        }

        /// <summary>
        /// Prepare external source of import
        /// </summary>
        /// <param name="SourceType"></param>
        /// <returns></returns>
        public IDbConnection GetConnection(DatabaseSource SourceType)
        {
            switch (SourceType)
            {
                case DatabaseSource.MSSQLServer:
                    {
                        return new SqlConnection(ConnectionString);
                    }
            }
            // None, or any other value, yields null; GetReader then returns null too, since null
            // is no SqlConnection.
            return null;
        }

        /// <summary>
        /// Get records set from source
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public IDataReader GetReader(IDbConnection connection)
        {
            // Runs SqlCommand as text through SqlHelper; only SqlConnection instances are handled.
            if (connection is SqlConnection)
                return SqlHelper.ExecuteReader((connection as SqlConnection), CommandType.Text, sqlCommand);

            return null;
        }
        #endregion

        protected bool UserIsSuperUser(int portalId, string userName)
        {
            // An unknown user name counts as not a superuser.
            bool isSuperuser = false;

            UserInfo user = UserController.GetUserByName(portalId, userName);
            if (user != null)
                isSuperuser = user.IsSuperUser;

            return isSuperuser;
        }

        public bool HasActualUserAdminRights()
        {
            // Reads the requesting user and portal from the current HTTP context, so it works only
            // during a request.
            PortalSettings portalSettings = ((PortalSettings)HttpContext.Current.Items["PortalSettings"]);

            string UserName = HttpContext.Current.User.Identity.Name;
            bool isSuperuser = false;

            bool isAdmin = false;
            if (UserName != string.Empty && UserIsSuperUser(portalSettings.PortalId, UserName))
            {
                isSuperuser = true;
            }

            // True for members of the portal's administrator role or for superusers; an empty user
            // name skips the superuser lookup.
            if (HttpContext.Current.User.IsInRole(portalSettings.AdministratorRoleName.ToString()) ||
                (UserName != string.Empty && UserIsSuperUser(portalSettings.PortalId, UserName)))
            {
                isAdmin = true;
            }
            return ((isAdmin ? true : isSuperuser));
        }


        /// <summary>
        /// Add user into selected role
        /// </summary>
        /// <param name="UserId"></param>
        private void AddUserToSelectedRoles(int UserId)
        {
            // Does nothing when no roles XML is set.
            if ((AdditionalRolesXML != null) && (AdditionalRolesXML != string.Empty))
            {
                DataSet ds = new DataSet();

                StringReader theReader = new StringReader(AdditionalRolesXML.ToString());
                ds.ReadXml(theReader);
                theReader.Close();
                RoleController objRole = new RoleController();


                // Only the first table is read, and each ROLEID must convert to an int. Rows with
                // ROLEID 3 and 5 add the user to both roles in PortalId, with Null.NullDate passed
                // as the date.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int roleId = Convert.ToInt32(dr["ROLEID"]);
                    objRole.AddUserRole(PortalId, UserId, roleId, Null.NullDate);
                }
            }
        }

        /// <summary>
        /// Save user info - inlucding all those protected information
        /// not usualy shown on Admin - user information
        /// </summary>
        /// <param name="pUserInfo">mapped info</param>
        /// <param name="isUserExists">flag if user already exists</param>
        private void SaveUserInfoToFile(UserInfo pUserInfo, bool isUserExists)
        {
            string userInfoString = "";
            if (pUserInfo != null)
            {
                // Builds one multi-line block per user, starting with a marker line; the password
                // is written as a fixed mask, so the log never holds it.
                userInfoString += " ---== **** ==---\r\n";
                userInfoString = userInfoString + "FirstName: " + pUserInfo.Profile.FirstName.ToString()+"\r\n";
                userInfoString = userInfoString +"LastName: " + pUserInfo.Profile.LastName.ToString()+"\r\n";
                userInfoString = userInfoString + "Street: " + pUserInfo.Profile.Street.ToString()+"\r\n";
                userInfoString = userInfoString + "City: " + pUserInfo.Profile.City.ToString()+"\r\n";
                userInfoString = userInfoString + "PostalCode: " + pUserInfo.Profile.PostalCode.ToString()+"\r\n";
                userInfoString = userInfoString + "Country: " + pUserInfo.Profile.Country.ToString()+"\r\n";
                userInfoString = userInfoString + "Telephone: " + pUserInfo.Profile.Telephone.ToString()+"\r\n";
                userInfoString = userInfoString + "Email: " + pUserInfo.Membership.Email.ToString()+"\r\n";
                userInfoString = userInfoString + "Username: " + pUserInfo.Membership.Username.ToString()+"\r\n";
                userInfoString = userInfoString + "DisplayName: " + pUserInfo.DisplayName.ToString()+"\r\n";
                userInfoString = userInfoString + "Password: ********\r\n";
                userInfoString = userInfoString + "Approved: " + pUserInfo.Membership.Approved.ToString()+"\r\n";
                userInfoString = userInfoString + "AffiliateID: " + pUserInfo.AffiliateID.ToString()+"\r\n";
                userInfoString = userInfoString + "Cell: " + pUserInfo.Profile.Cell.ToString()+"\r\n";
                userInfoString = userInfoString + "Unit: " + pUserInfo.Profile.Unit.ToString()+"\r\n";
                userInfoString = userInfoString + "Region: " + pUserInfo.Profile.Region.ToString()+"\r\n";
                userInfoString = userInfoString + "Fax: " + pUserInfo.Profile.Fax.ToString()+"\r\n";
                userInfoString = userInfoString + "IM: " + pUserInfo.Profile.IM.ToString()+"\r\n";
                userInfoString = userInfoString + "Website: " + pUserInfo.Profile.Website.ToString()+"\r\n";
                userInfoString = userInfoString + "PreferredLocale: " + pUserInfo.Profile.PreferredLocale.ToString()+"\r\n";
                userInfoString = userInfoString + "TimeZone: " + pUserInfo.Profile.TimeZone.ToString()+"\r\n";

                // The whole block goes through the dated writer, so only its first line carries
                // the timestamp and only its last line the trailing comma.
                WriteStringWithDateToFile(userInfoString);
            }
        }
    }
}
