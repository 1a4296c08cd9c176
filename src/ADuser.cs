/*
 * Looks up one attribute of a user account in the directory and returns it through a ref
 * parameter. Status codes report the outcome. The account name is escaped before it goes into the
 * search filter.
 */
using System;
using System.DirectoryServices;
using System.Text;

static class ADuser
{
    /// <summary>
    /// Returns 0 and sets p_value to the first value of p_property on the first match. Returns -1
    /// when no account matches, -2 on ArgumentOutOfRangeException (for example when indexing a
    /// value that isn't there), and -3 on any other exception. p_value is written only on success.
    /// </summary>
    public static int getUserInfo(string p_user, string p_property, ref string p_value)
    {
        string ldapPath = "LDAP://dc=corp,dc=example";
        using (DirectoryEntry directory = new DirectoryEntry(ldapPath))
        using (DirectorySearcher directorysearcher = new DirectorySearcher(directory))
        {
            try
            {
                directorysearcher.Filter = "(sAMAccountName=" + escapeLdapFilter(p_user) + ")";
                using (SearchResultCollection collection = directorysearcher.FindAll())
                {
                    if (collection.Count != 0)
                    {
                        p_value = collection[0].Properties[p_property][0].ToString();
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return -2;
            }
            catch (Exception)
            {
                return -3;
            }
        }
    }

    /// <summary>
    /// Replaces the characters special to LDAP filters with a backslash and two hex digits, so
    /// "a*b" becomes "a\2ab" and cannot widen the match. Null is returned as is.
    /// </summary>
    static string escapeLdapFilter(string value)
    {
        if (value == null) return value;
        StringBuilder sb = new StringBuilder();
        foreach (char ch in value)
        {
            switch (ch)
            {
                case '\\': sb.Append(@"\5c"); break;
                case '*': sb.Append(@"\2a"); break;
                case '(': sb.Append(@"\28"); break;
                case ')': sb.Append(@"\29"); break;
                case '\0': sb.Append(@"\00"); break;
                default: sb.Append(ch); break;
            }
        }
        return sb.ToString();
    }

}
