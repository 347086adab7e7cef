/*
 * Exercises the shared AppUser singleton's login and logout, counting UserLoged events and
 * checking name and admin status, then a FunctionLocker's lock id. The admin password is read by
 * reflection from AppUser's private constant, so the test follows whatever value the program
 * holds.
 */
using System.Reflection;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Views;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// The admin password as the program holds it.
        /// </summary>
        internal static string AdminPassword =>
            (string)typeof(AppUser).GetField("AdminPassword", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

        [Fact]
        public void LoginLogoutAndTheAdminPasswordCheck()
        {
            var user = AppUser.Default;
            int raised = 0;
            System.EventHandler count = (s, e) => raised++;
            user.UserLoged += count;
            try
            {
                // A non-admin name logs in with an empty password and raises the event once.
                Assert.True(user.Login("张三", ""));
                Assert.True(user.IsLogin());
                Assert.False(user.IsAdmin());
                Assert.Equal("张三", user.Name);
                Assert.Equal(1, raised);

                // A wrong admin password returns false, keeps the earlier user and raises nothing.
                Assert.False(user.Login("管理员", "wrong"));
                Assert.Equal("张三", user.Name);
                Assert.False(user.IsAdmin());
                Assert.Equal(1, raised);

                Assert.True(user.Login("管理员", AdminPassword));
                Assert.True(user.IsAdmin());
                Assert.Equal(2, raised);

                // Logging out also raises UserLoged, making the third count.
                user.Exit();
                Assert.False(user.IsLogin());
                Assert.False(user.IsAdmin());
                Assert.Equal(3, raised);
            }
            finally
            {
                // Detaching and exiting leaves the shared singleton logged out for later tests.
                user.UserLoged -= count;
                user.Exit();
            }
        }

        [Fact]
        public void FunctionLockHeldByOneFunctionUntilUnlocked()
        {
            var locker = new FunctionLocker();
            locker.Lock(2);
            Assert.True(locker.IsLock);
            Assert.Equal(2, locker.LockId);

            locker.Unlock();
            Assert.False(locker.IsLock);
            // -1 marks the unlocked state.
            Assert.Equal(-1, locker.LockId);

            locker.Lock(3);
            Assert.Equal(3, locker.LockId);
        }
    }
}
