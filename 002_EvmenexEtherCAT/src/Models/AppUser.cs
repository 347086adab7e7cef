using System;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 应用程序用户
    /// </summary>
    public class AppUser
    {
        /// <summary>
        /// One shared instance, reached through Default.
        /// </summary>
        private static AppUser _default = new AppUser();
        private string name;
        private string password;
        private const string Admin = "管理员";
        private const string AdminPassword = "<ADMIN_PASSWORD>";
        private bool isLogin;

        /// <summary>
        /// 初始化 <see cref="AppUser"/> class.
        /// </summary>
        protected AppUser()
        {

        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AppUser"/> class.
        /// </summary>
        ~AppUser()
        {

        }

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>The default.</value>
        public static AppUser Default => _default;

        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="name">登陆用户</param>
        /// <param name="password">登陆密码</param>
        public bool Login(string name, string password)
        {
            // Only the Admin name is checked against a password. Any other name is accepted as a
            // non-admin login.
            if (name == Admin)
            {
                if (password == AdminPassword)
                {
                    this.name = name;
                    this.password = password;
                    this.isLogin = true;
                    UserLoged?.Invoke(this, EventArgs.Empty);
                    return true;
                }

                // A wrong admin password keeps the previous login state and raises no event.
                return false;
            }

            this.name = name;
            this.password = password;
            this.isLogin = true;
            UserLoged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Name => name;

        /// <summary>
        /// Occurs when User Login.
        /// </summary>
        public event EventHandler UserLoged;

        /// <summary>
        /// 退出登陆
        /// </summary>
        public void Exit()
        {
            name = string.Empty;
            password = string.Empty;
            isLogin = false;
            // The same event reports logout as well as login. Handlers use IsLogin to tell them
            // apart.
            UserLoged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 是否管理员
        /// </summary>
        public bool IsAdmin()
        {
            // Admin rights depend only on the stored name.
            return name == Admin;
        }

        /// <summary>
        /// 是否有登陆
        /// </summary>
        public bool IsLogin()
        {
            return isLogin;
        }
    }
}
