// Stand-in for Intel's AMT High Level API and for the AMT device that it
// talks to; no network is used. The device of a host is a text file named
// after the host, in the folder that the environment setting AMT_DEVICES
// names (the current folder when it is unset). Its first line is the
// administrator's account, "user password" (a Kerberos user such as
// corp\admin stands there too: there is no domain to ask). Each further line
// is one digest user, "name password realm,realm permission", e.g.
// FCFH Fcfh-Pass1 General_Info,Hardware_Asset NetworkAccessPermission
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Intel.Manageability.ACL;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability
{
    public class ConnectionInfo
    {
        public enum AuthMethod
        {
            AMT_DIGEST_AUTH,
            AMT_KERBEROS_AUTH
        }

        internal string Host, User, Password;

        /// <summary>
        /// The useTLS, domain, method and proxy arguments are ignored in this stub, unlike the
        /// Intel class, which uses them to reach the device.
        /// </summary>
        public ConnectionInfo(string host, string user, string password,
            bool useTLS, string domain, AuthMethod method,
            ICredentials proxyCredentials, IWebProxy socksProxy)
        {
            Host = host;
            User = user;
            Password = password;
        }
    }

    public interface IAMTInstance
    {
        Config Config { get; }
    }

    // The AMT device of one host
    class AMTInstance : IAMTInstance
    {
        public Config Config { get; set; }
    }

    public class Config
    {
        public DigestUsers ACL { get; internal set; }
    }

    public static class AMTInstanceFactory
    {
        public static IAMTInstance Create(ConnectionInfo info)
        {
            string file = Path.Combine(
                Environment.GetEnvironmentVariable("AMT_DEVICES") ?? "",
                info.Host);

            if (!File.Exists(file))
                throw new ManageabilityException(
                    "No AMT device answers at " + info.Host + ".");

            if (File.ReadLines(file).FirstOrDefault() !=
                info.User + " " + info.Password)
                throw new ManageabilityException(
                    "The AMT device at " + info.Host + " refused the login.");

            return new AMTInstance
            {
                Config = new Config { ACL = new DigestUsers(file) }
            };
        }
    }
}

namespace Intel.Manageability.ACL
{
    public enum Realm
    {
        General_Info,
        Hardware_Asset
    }

    public enum AccessPermission
    {
        NetworkAccessPermission
    }

    public class DigestEntry
    {
        internal string Name, Password, Line;

        public DigestEntry(string name, SecureString password,
            List<Realm> realms, AccessPermission access)
        {
            Name = name;
            Password = new NetworkCredential("", password).Password;
            Line = name + " " + Password + " " +
                String.Join(",", realms) + " " + access;
        }
    }

    // The digest users of one device, kept in its file
    public class DigestUsers
    {
        string file;

        internal DigestUsers(string file)
        {
            this.file = file;
        }

        public void CreateOrUpdateDigestUser(DigestEntry entry)
        {
            string p = entry.Password;

            if (p.Length < 8 || p.Length > 32)
                throw new ACLManageabilityException(
                    "The password must hold 8 to 32 characters.",
                    ACLFailure.InvalidPasswordLength);

            if (!p.Any(char.IsUpper) || !p.Any(char.IsLower) ||
                !p.Any(char.IsDigit) ||
                p.All(c => char.IsUpper(c) || char.IsLower(c) ||
                    char.IsDigit(c)))
                throw new ACLManageabilityException(
                    "The password needs an upper-case letter, a lower-case " +
                    "letter, a digit and one other character.",
                    ACLFailure.WeakPassword);

            // Replace the user's line, or add one; the first line is the admin
            List<string> lines = File.ReadAllLines(file).ToList();
            int i = lines.FindIndex(1,
                line => line.Split(' ')[0] == entry.Name);

            if (i < 0)
                lines.Add(entry.Line);
            else
                lines[i] = entry.Line;

            File.WriteAllLines(file, lines);
        }
    }
}

namespace Intel.Manageability.Exceptions
{
    public class ManageabilityException : Exception
    {
        public ManageabilityException(string message) : base(message)
        {
        }
    }

    public enum ACLFailure
    {
        InvalidPasswordLength,
        WeakPassword
    }

    public class ACLManageabilityException : ManageabilityException
    {
        public ACLFailure Failure { get; }

        public ACLManageabilityException(string message, ACLFailure failure)
            : base(message)
        {
            Failure = failure;
        }
    }
}
