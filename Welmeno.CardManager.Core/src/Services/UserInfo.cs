/*
 * Holds a user's name, email and phone, and ToString prints them as
 * {FirstName=..,LastName=..,Email=..,Phone=..}.
 */
using System;

namespace Welmeno.CardManager.Services
{
    public class UserInfo
    {
        public override string ToString()
        {
            return $"{{{nameof(this.FirstName)}={this.FirstName},{nameof(this.LastName)}={this.LastName},{nameof(this.Email)}={this.Email},{nameof(this.Phone)}={this.Phone}}}";
        }

        public String FirstName { get; set; }

        public String LastName { get; set; }
        
        public String Email { get; set; }
        
        public String Phone { get; set; }
    }
}
