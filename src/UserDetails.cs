/*
 * User profile record with an ID, first name and surname, email, phone, user name, gender, and the
 * user type both as a number and as text.
 */
namespace Dalrero
{
    public class UserDetails
    {
	    public int iUserID { get; set; }
        public string sName { get; set; }
		public string sSurname { get; set; }
		public string sEmail { get; set; }
		public string sPhone { get; set; }
		public string sUserName { get; set; }
		public int iUserType { get; set; }
		public string sUserType { get; set; }
		public string sGender{ get; set; }

        /// <summary>
        /// Sets every string to empty and every number to zero, so a new instance has no null
        /// fields before data is filled in.
        /// </summary>
        public UserDetails()
        {
            this.iUserID = 0;
            this.sName = "";
            this.sSurname = "";
            this.sEmail = "";
            this.sPhone = "";
            this.sUserName = "";
            this.iUserType = 0;
            this.sUserType = "";
            this.sGender = "";
        }
    }
}
