/*
 * Login messages. LoginRequest covers email/password, Google and token logins and includes
 * validity helpers. LoginResponse returns a state, the trainer and an id token. NewAccountRequest
 * extends the login request with a name and photo and adds a character check on the name.
 * StarterRequest carries the sex and id of a starting choice.
 */
using System;

namespace BattleLib.Protocol.UserIdentity
{
	[Serializable]
	public class LoginRequest
	{
        public enum AccountTypeEnum
        {
            Basic,
            Google,
            Token
        }

        public string GameVersion { get; set; }

        public string Email { get; set; }
        public string Password { get; set; }

        public AccountTypeEnum AccountType { get; set; }

        public string GoogleUserID { get; set; }
        public string GoogleToken { get; set; }

        /// <summary>
        /// The initializer captures the local machine's UTC offset when the object is created. A
        /// deserialized request keeps the value sent by the client instead.
        /// </summary>
        public TimeSpan TimeOffset { get; set; } = DateTimeOffset.Now.Offset;

        public bool IsGoogle()
        {
            // AccountType alone is not enough: both the token and the user id must be non-empty,
            // or the request does not count as Google.
            return this.AccountType == AccountTypeEnum.Google
                && !string.IsNullOrEmpty(this.GoogleToken) 
                && !string.IsNullOrEmpty(this.GoogleUserID);
        }

        public bool IsBasic()
        {
            // IsGoogle cannot be true here because it requires AccountType Google, so IsBasic
            // reduces to the AccountType check.
            return this.AccountType == AccountTypeEnum.Basic && !IsGoogle();
        }

        /// <summary>
        /// Only the email format is checked. Password, account type and Google fields do not affect
        /// the result.
        /// </summary>
        public virtual bool IsValid()
        {
            if (!IsValidEmail()) return false;
            return true;
        }

        private bool IsValidEmail()
        {
            if (Email == null || string.IsNullOrEmpty(Email))
                return false;

            var atIndex = Email.IndexOf("@");
            var endDot = Email.LastIndexOf(".");
            return endDot > atIndex && atIndex > -1 && endDot > -1;
        }
	}

    [Serializable]
    public class LoginResponse
    {
        public enum ResponseStateEnum
        {
            /// <summary>
            /// Unknow is the zero value, so a response whose state was never set reads as Unknow.
            /// </summary>
            Unknow,
            OK,
            NoAccount,
            NeedData,
            Blocked
        }

        public ResponseStateEnum State { get; set; }
        
        public Core.Trainer Trainer { get; set; }

        public string IdToken { get; set; }
    }

    [Serializable]
    public class NewAccountRequest : LoginRequest
    {
        public string Name { get; set; }
        public string PhotoUrl { get; set; }

        // -- A bit more checks.. using only letters, digits and spaces
        public override bool IsValid()
        {
            // A null or all-blank name skips the character loop, so it passes whenever the email
            // is valid. "Ash Ketchum" passes. "Ash_K" fails on the underscore.
            if (this.Name != null && !string.IsNullOrEmpty(this.Name.Trim()))
            {
                foreach (char c in this.Name)
                    if (!char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)) return false;
            }

            return base.IsValid();
        }
    }

    [Serializable]
    public class StarterRequest
    {
        public string Sex { get; set; }
        public string Id { get; set; }
    }
}
