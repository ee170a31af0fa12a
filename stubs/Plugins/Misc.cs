/*
 * Stand-ins for three small plugins: the articy:draft runtime's StringUtils (Articy.Unity), an app-rating popup
 * (AppraterScript) and QuickSheet's TokenType (UnityQuickSheet).
 */
using System.Text;

namespace Articy.Unity
{
    public static class StringUtils
    {
        // Line breaks and tabs become the two-character escapes \n, \r and \t; nothing else changes.
        public static string EscapeString(string s)
        {
            var result = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }
    }
}

namespace UnityQuickSheet
{
    public enum TokenType { None, Word, Number, Separator }
}

public class AppraterScript
{
    static readonly AppraterScript shared = new AppraterScript();

    public string AppId { get; set; }

    public static AppraterScript SharedController()
    {
        return shared;
    }

    public static void ShowRaterPopup()
    {
        UnityEngine.Debug.Log("[Apprater] rating popup opens for app " + shared.AppId);
    }
}
