/*
 * Checks that ReadWriteUserInfo stores users with encrypted passwords in Routines.UserXmlPath, and
 * that SecurityMethods decrypts only under the same key name. The constructor writes an accounts
 * file and points LOGON_ACCOUNTS at it before Start, so SetUserInfo accepts or refuses credentials
 * by those lines; Dispose clears the variable again. The tests cover new users, a wrong password,
 * a shorter new password, a busy or unreadable users file and a repeated check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Automation.SchedulerLibrary;
using Automation.SchedulerLibrary.Security;
using Xunit;

namespace SchedulerLibrary.Tests
{
    public class UserInfoTests : LibraryTest
    {
        private const string LongPassword = "a much longer password than the next";

        public UserInfoTests()
        {
            Directory.CreateDirectory(PublicFolder);
            string accounts = Path.Combine(PublicFolder, "accounts");
            File.WriteAllLines(accounts, new[] { @"CORP\alice:" + LongPassword, @"corp\ALICE:short", @"CORP\bob:Secret2" });
            // Environment variables are process-wide, hence the reset in Dispose.
            Environment.SetEnvironmentVariable("LOGON_ACCOUNTS", accounts);
            Start(Routines.ApplicationSourceType.Client);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("LOGON_ACCOUNTS", null);
            base.Dispose();
        }

        [Fact]
        public void SetUserInfo_StoresAcceptedUsersWithEncryptedPasswords()
        {
            // The user is stored lower-case and IDs start at 1, the next user getting 2. The
            // password is absent from the file as plain text yet comes back intact through
            // GetUserInfo.
            Assert.True(ReadWriteUserInfo.SetUserInfo(@"CORP\Alice", LongPassword));

            Assert.Equal(1, ReadWriteUserInfo.GetUserID());
            Assert.Contains("<Username>alice</Username>", File.ReadAllText(Routines.UserXmlPath));
            Assert.DoesNotContain(LongPassword, File.ReadAllText(Routines.UserXmlPath));
            TaskStructure.Users alice = ReadWriteUserInfo.GetUserInfo(1);
            Assert.Equal(new[] { "alice", "CORP", LongPassword }, new[] { alice.Username, alice.DomainName, alice.Password });

            Assert.True(ReadWriteUserInfo.SetUserInfo(@"CORP\bob", "Secret2"));
            Assert.Equal(2, ReadWriteUserInfo.GetUserID());
            Assert.Equal("Secret2", ReadWriteUserInfo.GetUserInfo(2).Password);
        }

        [Fact]
        public void SetUserInfo_RefusesAWrongPassword()
        {
            Assert.False(ReadWriteUserInfo.SetUserInfo(@"CORP\alice", "wrong"));

            // A refused login writes no users file at all.
            Assert.False(File.Exists(Routines.UserXmlPath));
        }

        [Fact]
        public void AShorterNewPassword_LeavesEveryUserReadable()
        {
            ReadWriteUserInfo.SetUserInfo(@"CORP\alice", LongPassword);
            ReadWriteUserInfo.SetUserInfo(@"CORP\bob", "Secret2");

            // Replacing a long password with a shorter one must leave both users' passwords
            // decryptable.
            Assert.True(ReadWriteUserInfo.SetUserInfo(@"CORP\alice", "short"));

            Assert.Equal("short", ReadWriteUserInfo.GetUserInfo(1).Password);
            Assert.Equal("Secret2", ReadWriteUserInfo.GetUserInfo(2).Password);
        }

        [Fact]
        public void AUsersFileThatIsBusyOrUnreadable_IsLeftAsItIs()
        {
            ReadWriteUserInfo.SetUserInfo(@"CORP\alice", LongPassword);
            string stored = File.ReadAllText(Routines.UserXmlPath);

            // While the users file is marked as being read elsewhere, SetUserInfo still returns
            // true and SerializeUserDetails writes nothing. The file stays as it was, and
            // GetUserID then returns 0.
            ReadWriteTaskSchedules.FilesBeingDeserialized.Add(Routines.UserXmlPath);
            try
            {
                Assert.True(ReadWriteUserInfo.SetUserInfo(@"CORP\bob", "Secret2"));
                ReadWriteUserInfo.SerializeUserDetails(Routines.UserXmlPath, new List<TaskStructure.Users> { new TaskStructure.Users { Username = "bob", Password = "Secret2", UserID = 1 } });
                Assert.Contains(Routines.UserXmlPath, ReadWriteTaskSchedules.FilesBeingDeserialized);
            }
            finally
            {
                ReadWriteTaskSchedules.FilesBeingDeserialized.Remove(Routines.UserXmlPath);
            }
            Assert.Equal(stored, File.ReadAllText(Routines.UserXmlPath));
            Assert.Equal(0, ReadWriteUserInfo.GetUserID());

            // With alice's stored password made undecryptable, adding bob still returns true but
            // leaves alice's entry in the file and GetUserID at 0.
            File.WriteAllText(Routines.UserXmlPath, Regex.Replace(stored, "<Password>.*</Password>", "<Password>unreadable</Password>"));
            Assert.True(ReadWriteUserInfo.SetUserInfo(@"CORP\bob", "Secret2"));
            Assert.Contains("<Username>alice</Username>", File.ReadAllText(Routines.UserXmlPath));
            Assert.Equal(0, ReadWriteUserInfo.GetUserID());
        }

        [Fact]
        public void CheckAndUpdateUserInfo_AgainLeavesTheStoredPassword()
        {
            ReadWriteUserInfo.SetUserInfo(@"CORP\alice", LongPassword);

            // A repeated check must not change the stored password.
            ReadWriteUserInfo.CheckAndUpdateUserInfo();

            Assert.Equal(LongPassword, ReadWriteUserInfo.GetUserInfo(ReadWriteUserInfo.GetUserID()).Password);
        }

        [Fact]
        public void Passwords_DecryptOnlyUnderTheirKeyName()
        {
            SecurityMethods security = new SecurityMethods();
            // The key name ties the ciphertext to it: another name throws a
            // CryptographicException, and null plain text encrypts to an empty string.
            string encrypted = security.EncryptString(LongPassword, "one key");

            Assert.Equal(LongPassword, security.DecryptString(encrypted, "one key"));
            Assert.ThrowsAny<CryptographicException>(() => security.DecryptString(encrypted, "another key"));
            Assert.Equal("", security.EncryptString(null, "one key"));
        }
    }
}
