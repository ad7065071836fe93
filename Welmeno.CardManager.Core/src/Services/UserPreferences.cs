/*
 * Holds logging switches and user details; LogInfo starts true, LogDebug false and UserInfo
 * non-null, so ToString embeds UserInfo's own text.
 */
using System;

namespace Welmeno.CardManager.Services
{
    public class UserPreferences
    {
        public override string ToString()
        {
            return $"{{{nameof(this.LogInfo)}={this.LogInfo},{nameof(this.LogDebug)}={this.LogDebug},{nameof(this.UserInfo)}={this.UserInfo}}}";
        }

        public Boolean LogInfo { get; set; } = true;

        public Boolean LogDebug { get; set; }
        
        public UserInfo UserInfo { get; set; } = new UserInfo();

    }
}
