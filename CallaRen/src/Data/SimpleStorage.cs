/*
 * Keeps login details in the platform secure storage under fixed string keys: user id, token,
 * refresh token, account, password and login type, plus a last username. The setters are async
 * void, so callers cannot await them, and a read started right after a save may run before the
 * write finishes. Storage errors are logged through LogService rather than thrown, except in
 * GetLastLoginUsernameAsync. GetUserSimpleInfoAsync reads the six login keys one after another
 * into a new UserSimpleInfo. A read that throws yields an empty string, while a key that is absent
 * comes back from the storage as null.
 */
using CallaRen.Services;
using WCloud.Client.Models;

namespace CallaRen.Data
{
    public class SimpleStorage
    {
        /// <summary>
        /// Returns at once on null input. Writes run in order and the first failure skips the rest:
        /// if the Token write throws, UserId is already stored and RefreshToken is never written.
        /// </summary>
        public static async void SaveUserSimpleInfo(UserSimpleInfo userInfo)
        {
            if (userInfo == null)
                return;

            try
            {
                await SecureStorage.Default.SetAsync("UserId", userInfo.Id);
                await SecureStorage.Default.SetAsync("Token", userInfo.Token);
                await SecureStorage.Default.SetAsync("RefreshToken", userInfo.RefreshToken);
                return;
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Nothing is stored unless both values are non-empty. Account is written before Password,
        /// so a failure on the second leaves only the first saved.
        /// </summary>
        public static async void SaveUserAccountAndPassword(string account, string password)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
                return;

            try
            {
                await SecureStorage.Default.SetAsync("Account", account);
                await SecureStorage.Default.SetAsync("Password", password);
                return;
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Removes six keys but keeps LastUsername, so the last username survives this call.
        /// Removal is synchronous, and an exception on one key skips the removals after it.
        /// </summary>
        public static void ClearUserSimpleInfo()
        {
            try
            {
                SecureStorage.Default.Remove("UserId");
                SecureStorage.Default.Remove("Token");
                SecureStorage.Default.Remove("RefreshToken");
                SecureStorage.Default.Remove("Account");
                SecureStorage.Default.Remove("Password");
                SecureStorage.Default.Remove("LoginType");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Awaits the six reads in sequence. Each helper catches its own errors, so this method
        /// completes even when storage fails, with empty strings in the failed fields.
        /// </summary>
        public static async Task<UserSimpleInfo> GetUserSimpleInfoAsync()
        {
            UserSimpleInfo userInfo = new UserSimpleInfo();

            userInfo.Id = await GetUserIdAsync();
            userInfo.Token = await GetUserTokenAsync();
            userInfo.RefreshToken = await GetUserRefreshTokenAsync();
            userInfo.Account = await GetUserAccountAsync();
            userInfo.Password = await GetUserPasswordAsync();
            userInfo.LoginType = await GetUserLoginTypeAsync();

            return userInfo;
        }

        /// <summary>
        /// Starts as an empty string, so an exception yields "" while an absent key yields null
        /// from GetAsync; callers can receive either.
        /// </summary>
        private static async Task<string> GetUserIdAsync()
        {
            string ret = "";
            try
            {
                ret = await SecureStorage.Default.GetAsync("UserId");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as the user id reader, for the Token key.
        /// </summary>
        private static async Task<string> GetUserTokenAsync()
        {
            string token = "";
            try
            {
                token = await SecureStorage.Default.GetAsync("Token");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return token;
        }

        /// <summary>
        /// Same pattern, for the RefreshToken key.
        /// </summary>
        private static async Task<string> GetUserRefreshTokenAsync()
        {
            string refreshToken = "";
            try
            {
                refreshToken = await SecureStorage.Default.GetAsync("RefreshToken");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return refreshToken;
        }

        /// <summary>
        /// Same pattern, for the Account key written by SaveUserAccountAndPassword.
        /// </summary>
        private static async Task<string> GetUserAccountAsync()
        {
            string account = "";
            try
            {
                account = await SecureStorage.Default.GetAsync("Account");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return account;
        }

        /// <summary>
        /// Same pattern, for the Password key written alongside Account.
        /// </summary>
        private static async Task<string> GetUserPasswordAsync()
        {
            string password = "";
            try
            {
                password = await SecureStorage.Default.GetAsync("Password");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return password;
        }

        /// <summary>
        /// Async void, so a storage exception, such as the one for a null username, is caught and
        /// logged here.
        /// </summary>
        public static async void SetLastLoginUsernameAsync(string username)
        {
            try
            {
                await SecureStorage.Default.SetAsync("LastUsername", username);
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Has no try, so a storage exception reaches the caller. An absent key gives null.
        /// </summary>
        public static async Task<string> GetLastLoginUsernameAsync()
        {
            return await SecureStorage.Default.GetAsync("LastUsername");
        }

        /// <summary>
        /// Writes only LoginType; GetUserLoginTypeAsync reads it back and ClearUserSimpleInfo
        /// removes it.
        /// </summary>
        public static async void SetUserLoginTypeAsync(string loginType)
        {
            try
            {
                await SecureStorage.Default.SetAsync("LoginType", loginType);
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Also used by GetUserSimpleInfoAsync. It returns an empty string on an exception and null
        /// when the key is absent.
        /// </summary>
        public static async Task<string> GetUserLoginTypeAsync()
        {
            string logintype = "";
            try
            {
                logintype = await SecureStorage.Default.GetAsync("LoginType");
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }

            return logintype;
        }
    }
}
