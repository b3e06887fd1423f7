/*
 * Reads and saves the current user's email value through the user store.
 */
using Cyvetix.Folio;
using Cyvetix.Folio.Stores;

namespace Norralor
{
    public static class UserManager
    {

        /// <summary>
        /// Sets the value on the in-memory user, persists it through a Users store that is disposed
        /// right after, then reloads module items.
        /// </summary>
        public static void UpdateUserEmail(string email)
        {
            var user = AppManager.Users.CurrentUser;
            user.SetValue("email",email);
            using (var store = new Users())
            {
                store.Update(user);
            }

            AppManager.Content.ReloadModuleItems();
        }

        public static bool HasUserEmail
        {
            get
            {
                return AppManager.Users.CurrentUser.HasValue("email");
            }
        }

        public static string UserEmail
        {
            get
            {

                return AppManager.Users.CurrentUser.GetValue("email");
            }
        }

    }
}
