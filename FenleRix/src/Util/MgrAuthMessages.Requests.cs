/*
 * Request messages for account and login actions. Each class sets a fixed numeric id in its
 * constructor and copies its arguments into public fields without checks, so null or empty strings
 * pass through unchanged. Classes with no fields of their own send only their id. Within this file
 * the ids are all distinct, running from 4001 to 4008 and from 4018 to 4020.
 */
namespace FenleRix.Util
{
    public class SendLoginWithCredentialsMessage : MessageBase
    {
        public string email;
        public string password;

        /// <summary>
        /// The email and password are stored exactly as given, and the password stays in plain text
        /// in its field.
        /// </summary>
        public SendLoginWithCredentialsMessage(string userEmail, string userPassword)
        {
            id = 4001;
            email = userEmail;
            password = userPassword;
        }
    }

    public class SendLoginWithWebSSOMessage : MessageBase
    {
        public string code;
        public string code_verifier;
        public string code_challenge;
        /// <summary>
        /// The parameters share their names with the fields, so the this. prefix is what sends each
        /// value to the field rather than back to the parameter.
        /// </summary>
        public SendLoginWithWebSSOMessage(string code, string codeVerifier, string codeChallenge)
        {
            id = 4020;
            this.code = code;
            this.code_verifier = codeVerifier;
            this.code_challenge = codeChallenge;
        }
    }

    public class SendLoginWithSocialMessage : MessageBase
    {
        public string provider;
        public string id_token;
        public string access_token;

        /// <summary>
        /// The provider, id token and access token are copied in order, and nothing here checks
        /// that the tokens match the provider.
        /// </summary>
        public SendLoginWithSocialMessage(string socialProvider, string idToken, string accessToken)
        {
            id = 4002;
            provider = socialProvider;
            id_token = idToken;
            access_token = accessToken;
        }
    };

    public class SendCreateAccountMessage : MessageBase
    {
        public string email;
        public string password;
        public string first_name;
        public string last_name;

        /// <summary>
        /// All four arguments are required, since no other constructor leaves out the names.
        /// </summary>
        public SendCreateAccountMessage(string userEmail, string userPassword, string firstName, string lastName)
        {
            id = 4003;
            email = userEmail;
            password = userPassword;
            first_name = firstName;
            last_name = lastName;
        }
    };

    // Used to pull user info from Mgr to send to UI.
    public class SendGetUserInfoMessage : MessageBase
    {
        public SendGetUserInfoMessage()
        {
            id = 4004;
        }
    }

    // Used to pull user Language from Mgr to send to UI.
    public class SendGetUserLocaleMessage : MessageBase
    {
        public SendGetUserLocaleMessage()
        {
            id = 4018;
        }
    }

    // Used to set user Language in Mgr.
    public class SendSetUserLocaleMessage : MessageBase
    {
        public string language_country_code;
        /// <summary>
        /// The code is stored as given, with no check of its format.
        /// </summary>
        public SendSetUserLocaleMessage(string lang_country_code)
        {
            id = 4019;
            language_country_code = lang_country_code;
        }

    };

    // Used to log user out from Mgr
    public class SendUserLogOutMessage : MessageBase
    {
        public SendUserLogOutMessage()
        {
            id = 4005;
        }
    };

    public class SendEmailVerificationMessage : MessageBase
    {
        public SendEmailVerificationMessage()
        {
            id = 4007;
        }
    }

    public class SendForgotPasswordMessage : MessageBase
    {
        public string email;
        /// <summary>
        /// The address is copied unchanged, and an empty string is not rejected.
        /// </summary>
        public SendForgotPasswordMessage(string userEmail)
        {
            id = 4006;
            email = userEmail;
        }
    };

    // Used to get the current verification status from MgrFinsys
    public class SendVerifyUserStatusMessage : MessageBase
    {
        public SendVerifyUserStatusMessage()
        {
            id = 4008;
        }
    }
}
