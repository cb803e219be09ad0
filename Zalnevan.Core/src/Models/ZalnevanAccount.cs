/*
 * Holds one user's identity, credentials and tokens, and answers questions about them: whether the
 * account is social and which provider it uses, what role it has, and whether it is logged in or
 * enrolled. The provider is stored as the last character of IdToken. The Is…Account checks read
 * that character, and RefreshSocialToken writes it back when a new token arrives. FillLogInfo and
 * RefreshTokens update the account after a login call, while FinishEnrollment and ResetEnrollment
 * toggle an in-memory enrollment flag. ToDict exports only the identity fields.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using Zalnevan.Core.Helpers;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.Models
{
    public class ZalnevanAccount
    {
        public string Guid { get; private set; }
        public string Email { get; private set; }
        public string Password { get; private set; }
        public string IdToken { get; private set; }
        public UserProfileType Type { get; private set; }
        public string FirebaseToken { get; private set; }
        public string ApiToken { get; private set; }
        /// <summary>
        /// Name and Surname start as empty strings rather than null, so GetFullName and
        /// GetCapitalLetters work on accounts built by the first two constructors.
        /// </summary>
        public string Name { get; private set; } = string.Empty;
        public string Surname { get; private set; } = string.Empty;

        /// <summary>
        /// No constructor takes this flag, so each new instance starts unenrolled until
        /// FinishEnrollment runs.
        /// </summary>
        private bool IsEnrolled;

        public ZalnevanAccount(string email, string password, string idToken, UserProfileType type = UserProfileType.Unknown)
        {
            this.Email = email;
            this.Password = password;
            this.IdToken = idToken;
            this.Type = type;
        }

        public ZalnevanAccount(string email, string password, string idToken, string guid, UserProfileType type = UserProfileType.Unknown)
        {
            this.Email = email;
            this.Password = password;
            this.IdToken = idToken;
            this.Type = type;
            this.Guid = guid;
        }

        public ZalnevanAccount(string email, string password, string idToken, string name, string surname, UserProfileType type = UserProfileType.Unknown)
        {
            this.Email = email;
            this.Password = password;
            this.IdToken = idToken;
            this.Type = type;
            this.Name = name;
            this.Surname = surname;
        }

        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor, matching JSON properties to
        /// parameters by name. It is the only constructor that also restores FirebaseToken.
        /// </summary>
        [JsonConstructor]
        public ZalnevanAccount(string email, string password, string idToken, UserProfileType type, string guid, string name, string surname, string firebaseToken)
        {
            this.Email = email;
            this.Guid = guid;
            this.Password = password;
            this.IdToken = idToken;
            this.Type = type;
            this.Name = name;
            this.Surname = surname;
            this.FirebaseToken = firebaseToken;
        }

        public bool IsSocialAccount()
        {
            // Any non-empty IdToken counts as social, whatever its last character. Dummy passes
            // null, so a dummy is not social.
            return !string.IsNullOrEmpty(IdToken);
        }

        public bool IsGoogleAccount()
        {
            if (IsSocialAccount())
            {
                // The provider is the token's last character: '0' here, '1' for Microsoft and '3'
                // for Apple. A token ending in '2' or a letter is social but matches none of the
                // three.
                return IdToken.Last().Equals('0');
            }
            else
            {
                return false;
            }

        }

        public bool IsMicrosoftAccount()
        {
            if (IsSocialAccount())
            {
                return IdToken.Last().Equals('1');
            }
            else
            {
                return false;
            }
        }

        public bool IsAppleAccount()
        {
            if (IsSocialAccount())
            {
                return IdToken.Last().Equals('3');
            }
            else
            {
                return false;
            }
        }

        public static ZalnevanAccount Dummy()
        {
            // Uses the guid constructor with a fresh random Guid and no IdToken, so the dummy is
            // neither social nor logged in, because FirebaseToken stays null.
            return new ZalnevanAccount("dummy@sample.example", "123456", null, System.Guid.NewGuid().ToString(), UserProfileType.Unknown);
        }

        public virtual bool isAccountLogged()
        {
            // Logged-in state comes only from FirebaseToken being non-empty; FillLogInfo and
            // RefreshTokens are the methods here that change it after construction.
            return !string.IsNullOrEmpty(FirebaseToken);
        }

        public virtual bool isAccountEnrolled()
        {
            return IsEnrolled;
        }

        public bool IsTeacher()
        {
            return Type == UserProfileType.Teacher;
        }

        public bool IsStudent()
        {
            return Type == UserProfileType.Student;
        }

        public bool IsFamily()
        {
            return Type == UserProfileType.Parent;
        }

        public bool IsSandbox()
        {
            // Sandbox status is not kept on the account; each call looks it up through
            // StoredValuesHelper for this instance.
            return StoredValuesHelper.GetUserIsSandbox(this);
        }

        public string GetFullName()
        {
            // An empty part leaves a stray space: Name "Ana" with Surname "" gives "Ana ", and two
            // empty parts give " ".
            return $"{Name} {Surname}";
        }

        public string GetFullNameUnderscore()
        {
            return $"{Name}_{Surname}";
        }

        public string GetCapitalLetters()
        {
            // Returns up to two initials. Name "Ana" with Surname "Ruiz" gives "AR", and an empty
            // Name gives "R". A null Name gives "" without Surname being read.
            if (Name != null)
            {
                if (Name.Length > 0 && Surname.Length > 0)
                {
                    return $"{Name.Substring(0, 1)}{Surname.Substring(0, 1)}";
                }
                else if (Name.Length > 0)
                {
                    return $"{Name.Substring(0, 1)}";
                }
                else if (Surname.Length > 0)
                {
                    return $"{Surname.Substring(0, 1)}";
                }
                else
                {
                    return "";
                }
            }

            return "";
        }

        public bool IsSameAccount(ZalnevanAccount account)
        {
            // Identity is the Guid alone, and email and tokens are ignored. Two accounts whose
            // Guid is null compare equal.
            return Guid == account.Guid;
        }

        public Dictionary<string, object> ToDict()
        {
            // Type is exported as its int value; email, password and tokens are left out.
            return new Dictionary<string, object>
            {
                { "guid", Guid },
                { "name", Name },
                { "surname", Surname },
                { "type", (int)Type }
            };
        }

        public void RefreshSocialToken(string idToken)
        {
            // Keeps the provider of the current token: if IdToken is "abc0", the new value "xyz"
            // is stored as "xyz0". A non-social account, or one whose suffix is not 0, 1 or 3,
            // keeps its old IdToken.
            if (IsGoogleAccount())
            {
                IdToken = $"{idToken}0";
            }
            else if (IsMicrosoftAccount())
            {
                IdToken = $"{idToken}1";
            }
            else if (IsAppleAccount())
            {
                IdToken = $"{idToken}3";
            }
        }

        public void RefreshTokens(string firebaseToken, string idToken)
        {
            // Unlike RefreshSocialToken, this stores idToken as given, so any provider suffix has
            // to be in the value already.
            FirebaseToken = firebaseToken;
            IdToken = idToken;
        }

        public void FillLogInfo(string newEmail, string guid, UserProfileType userProfileType, string name, string surname, string firebaseToken)
        {
            // An email already on the account is kept, and newEmail fills it only when it is null
            // or empty. Every other field is overwritten, even with nulls.
            if (string.IsNullOrEmpty(Email))
            {
                Email = newEmail;
            }

            this.Guid = guid;
            this.Name = name;
            this.Surname = surname;
            this.Type = userProfileType;
            this.FirebaseToken = firebaseToken;
        }

        public void FinishEnrollment()
        {
            IsEnrolled = true;
        }

        public void ResetEnrollment()
        {
            IsEnrolled = false;
        }
    }
}
