// Stand-in for the Parse SDK's ParseException: an error of a Parse call with its Parse error code.
using System;

namespace Parse
{
    /// <summary>
    /// Carries an ErrorCode alongside the message and an optional inner exception; only the
    /// constructor sets the code.
    /// </summary>
    public class ParseException : Exception
    {
        /// <summary>Parse error codes (the real SDK's names and values).</summary>
        public enum ErrorCode
        {
            OtherCause = -1,
            InternalServerError = 1,
            ConnectionFailed = 100,
            ObjectNotFound = 101,
            InvalidQuery = 102,
            InvalidClassName = 103,
            MissingObjectId = 104,
            InvalidKeyName = 105,
            InvalidPointer = 106,
            InvalidJSON = 107,
            CommandUnavailable = 108,
            NotInitialized = 109,
            IncorrectType = 111,
            InvalidChannelName = 112,
            PushMisconfigured = 115,
            ObjectTooLarge = 116,
            OperationForbidden = 119,
            CacheMiss = 120,
            InvalidNestedKey = 121,
            InvalidFileName = 122,
            InvalidACL = 123,
            TimeoutError = 124,
            InvalidEmailAddress = 125,
            DuplicateValue = 137,
            InvalidRoleName = 139,
            ExceededQuota = 140,
            ScriptFailed = 141,
            ValidationFailed = 142,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            EmailTaken = 203,
            EmailMissing = 204,
            EmailNotFound = 205,
            SessionMissing = 206,
            MustCreateUserThroughSignup = 207,
            AccountAlreadyLinked = 208,
            InvalidSessionToken = 209,
            LinkedIdMissing = 250,
            InvalidLinkedSession = 251,
            UnsupportedService = 252
        }

        public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause) { Code = code; }

        public ErrorCode Code { get; private set; }
    }
}
