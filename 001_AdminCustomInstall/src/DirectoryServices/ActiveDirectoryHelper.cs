/*
 * Queries Active Directory over LDAP for group distinguished names and user entries, and lists
 * group principals through the account-management API. Both static methods build an LDAP path from
 * the domain and bind with secure authentication. They use the caller's filter or a default one
 * and search the whole subtree. They report failure through the out message with a null result.
 * The instance method GetGroups builds a wildcard query-by-example group and passes it to
 * SearchGroups, which copies every match into a list.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using SurePassClassLib.Extensions;
using System.Web.UI.WebControls;

namespace AdminCustomInstall.DirectoryServices
{
    public class ActiveDirectoryHelper
    {

        /// <summary> 
        /// </summary>
        /// <param name="domain"> Data source - the default connection source </param>        
        /// <param name="message"> Returns any info / error message</param>
        /// <returns> The distinguished names of the groups found, or null on error </returns>
        public static StringCollection GetAdGroups(string domain, string filter, out string message)
        {
            // The collection starts empty, so a search with no matches returns an empty collection
            // rather than null.
            StringCollection groups = new StringCollection();
            string lpAdSearchFilter = "(&(objectCategory=group))";
            message = string.Empty;

            try
            {
                using DirectoryEntry ldapConnection = new DirectoryEntry("LDAP://" + domain)
                {
                    AuthenticationType = AuthenticationTypes.Secure
                };
          
                // A non-empty filter replaces the default group filter entirely rather than being
                // combined with it. A filter that matches non-group objects therefore still has
                // their distinguishedName collected.
                if (filter.IsNullOrEmpty() == false)
                    lpAdSearchFilter = filter;

                using DirectorySearcher search = new DirectorySearcher(ldapConnection)
                {
                    Filter = lpAdSearchFilter,
                    PropertiesToLoad = { "distinguishedName" },
                    SearchScope = SearchScope.Subtree
                };
                
                using SearchResultCollection found = search.FindAll();
                // Results can carry properties beyond the one requested, so the inner check below
                // keeps only values under the distinguishedname property, matched without regard
                // to case.
                foreach (SearchResult result in found)
                {
                    ResultPropertyCollection fields = result.Properties;
                    if (fields.PropertyNames != null)
                        foreach (string ldapField in fields.PropertyNames)
                            foreach (Object myCollection in fields[ldapField])
                            { 
                                if(ldapField.Equals("distinguishedname",StringComparison.OrdinalIgnoreCase))
                                    groups.Add((String)myCollection);
                            }
                }
                return groups;
            }
            catch (Exception ex)
            {
                // A bad domain, a failed bind or an invalid filter all end here. Callers must
                // check for null before using the result and read the reason from message.
                message = ex.Message;
                return null;
            }


        }
        /// <summary> 
        /// </summary>
        /// <param name="domain"> Data source - the default connection source </param>        
        /// <param name="message"> Returns any info / error message</param>
        /// <returns> The users found, or null on error </returns>

        public static SearchResultCollection GetAdUsers(string domain, string filter, out string message)
        {
            message = string.Empty;
            SearchResultCollection results;
            // The default matches person objects of class user. Only the five attributes listed
            // below are loaded for each result.
            string lpAdSearchFilter = "(&(objectCategory=person)(objectClass=user))";
            try
            {
                DirectoryEntry directoryConnection = new DirectoryEntry("LDAP://" + domain)
                {
                    AuthenticationType = AuthenticationTypes.Secure
                };

                if (!string.IsNullOrEmpty(filter))
                    lpAdSearchFilter = filter;

                DirectorySearcher searcher = new DirectorySearcher(directoryConnection)
                {
                    Filter = lpAdSearchFilter,
                    PropertiesToLoad = { "sn", "givenName", "sAMAccountName", "mobile", "mail" },
                    SearchScope = SearchScope.Subtree
                };

                // The returned collection is disposable, and it passes to the caller, which is
                // responsible for disposing it.
                results = searcher.FindAll();

                // With 42 matches the message reads "Connection successful. There are 42 users in
                // that domain." With a custom filter the count covers whatever matched, not only
                // users.
                message = string.Format("Connection successful. There are {0} users in that domain.", results.Count);

            }
            catch (Exception ex)
            {
                // On failure the message starts with "Connection FAILED. ERROR = ", followed by
                // the exception text.
                message = "Connection FAILED. ERROR = " + ex.Message;
                return null;
            }

            return results;

        }



        /// <summary>
        /// To search a Group(s) in the Ad defined for all groups
        /// </summary>
        /// <param name="domainName"></param>
        public List<Principal> GetGroups(string domainName)
        {
            // A Name of "*" makes the query-by-example principal match every group in the domain.
            GroupPrincipal qbeGroupPrincipal = new GroupPrincipal(new PrincipalContext(ContextType.Domain, domainName));
            qbeGroupPrincipal.Name = "*";
            return SearchGroups(qbeGroupPrincipal);
        }

        private List<Principal> SearchGroups(GroupPrincipal parGroupPrincipal)
        {
            List<Principal> MyList = new List<Principal>();

            PrincipalSearcher ps = new PrincipalSearcher();
            ps.QueryFilter = parGroupPrincipal;

            // The matches are copied into a list, so callers get a reusable list instead of a
            // one-pass search result.
            foreach (Principal prUnit in ps.FindAll())
            {
                MyList.Add(prUnit);
            }
            return MyList;
        }

    }
}
