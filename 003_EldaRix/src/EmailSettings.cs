/*
 * Holds the sender address, SMTP server, port, login and encryption flags used to send mail,
 * checks them through the Valid property, and keeps a list of recipient strings. Valid is
 * recomputed from the public fields on every read, so it always reflects later changes to them.
 * AddRecipientList splits the candidate and each stored entry with StringUtility.SplitEmailList,
 * but stores the candidate as the original unsplit string, and only when no stored entry already
 * covers all of its addresses.
 */
using System;
using System.Collections.Specialized;

namespace EldaRix
{
    //
    //  Email Parameters to send the mail
    //
    public class EmailSettings
    {
        public string   EmailAddress;
        public string   OutgoingEmailServer;
        public int      OutgoingServerPort;
        public Boolean  RequiresAuthentication;
        public Boolean  RequiresEncryption;
        public string   UserName;
        public string   Password;

        public StringCollection CommonRecipientList;

        public Boolean Valid
        {
            get
            {
                // The null-or-empty test runs first, so IsValidEmailAddress is never handed null
                // or an empty string.
                if (this.EmailAddress == null || this.EmailAddress == "")
                {
                    return false;
                }

                if (!StringUtility.IsValidEmailAddress(this.EmailAddress)) 
                {  
                    return false;
                }

                if (this.OutgoingEmailServer == null || this.OutgoingEmailServer == "")
                {
                    return false;
                }

                // User name and password are required only when authentication is on; the port and
                // RequiresEncryption are never checked here.
                if (this.RequiresAuthentication)
                {
                    if (this.UserName == null || this.UserName == "")
                    {
                        return false;
                    }

                    if (this.Password == null || this.Password == "")
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public EmailSettings()
        {
            this.OutgoingServerPort = 25;
            this.CommonRecipientList = new StringCollection();
        }

        public void AddRecipientList(string list)
        {
            if (list == null || list == "")
            {
                return;
            }

            if (this.CommonRecipientList == null)
            {
                this.CommonRecipientList = new StringCollection();
            }
            int i, j, k;

            string[] listA = StringUtility.SplitEmailList(list);

            if (listA == null)
            {
                return;
            }

            if (listA.Length == 0)
            {
                return;
            }

            // see if this email already exists, if so, don't bother adding
            for (i = 0; i < this.CommonRecipientList.Count; i++)
            {
                string[] compareListA = StringUtility.SplitEmailList(this.CommonRecipientList[i]);

                Boolean found = true;

                for (j = 0; j < listA.Length; j++)
                {
                    Boolean foundemail = false;

                    for (k = 0; k < compareListA.Length; k++)
                    {
                        if (String.Compare(listA[j], compareListA[k],true) == 0)
                        {
                            // found it
                            foundemail = true;
                            break;
                        }
                    }

                    if (!foundemail)
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    return;
                }
            }
 
            this.CommonRecipientList.Add(list);
        }
    }
}
