/*
 * Holds a service URL, credentials and a language setting; AuthType starts at 1.
 */
namespace SyncCCM.Models;

public class AppSettings
{
    public int AuthType { get; set; } = 1; //default
    public string WsCcmUrl { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string AppLanguage { get; set; }
}
