/*
 * Holds one user's id, name, contact and password strings, and an optional settings id; a null
 * UserSettingsId leaves the user without settings.
 */
using System;

namespace AltaLor.SDK.Models
{
    public partial class Users
    {
        public Guid UserId { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EMail { get; set; }
        public string PhoneNumber { get; set; }
        public Guid? UserSettingsId { get; set; }
        public string Password { get; set; }

        public virtual UserSettings UserSettings { get; set; }
    }
}
