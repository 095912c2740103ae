/*
 * Holds an enterprise number and password as plain settable fields with no change notification or
 * validation.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    public class LoginInfo
    {
        #region Constructors

        /// <summary>
        /// The parameterless form sets EnterpriseNo to the literal text "Empty" but Password to an
        /// empty string.
        /// </summary>
        public LoginInfo()
            : this("Empty", string.Empty)
        {
        }

        public LoginInfo(string enterpriseNo, string password)
        {
            this.EnterpriseNo = enterpriseNo;
            this.Password = password;
        }

        #endregion

        #region Properties

        private string enterpriseNo;

        public string EnterpriseNo
        {
            get { return enterpriseNo; }
            set { enterpriseNo = value; }
        }

        private string password;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns this same instance unchanged; nothing is read or loaded.
        /// </summary>
        public LoginInfo LoadLastLoginInfo()
        {
            return this;
        }

        #endregion
    }
}
