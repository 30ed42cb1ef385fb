using System;
using System.Collections.Generic;
using System.Linq;
using Intel.Manageability;
using Intel.Manageability.ACL;
using Intel.Manageability.Exceptions;
using System.Security;

namespace Make_FCFH_User
{
    class Program
    {
        /// <summary>
        /// Exit codes: 1 for too few arguments, 2 when the AMT instance cannot be created, 3 when
        /// the digest user call fails, 0 on success.
        /// </summary>
        static int Main(string[] args)
        {
            string HOST;
            // Connection credentials
            string USER;
            string PASSWORD;

            // What to name FCFH, but you can name it whatever you want.
            string DIGESTUSER = 
                "FCFH";

            // FCFH password
            string NEW_DIGESTPASSWORD;
	
            // Get the values out of the arguments                
            try
            {
                // Fewer than four arguments makes one of these indexes throw, and the catch turns
                // that into the usage text and exit code 1. Arguments past the fifth are ignored.
                HOST = args[0];
                USER = args[1];
                PASSWORD = args[2];
                NEW_DIGESTPASSWORD = args[3];
            }

            catch
            {
                System.Console.WriteLine(
                    "Four parameters are required, the 5th is optional.");
                System.Console.WriteLine("IP or FQDN of AMT.");
                System.Console.WriteLine("User Name to log in with.");
                System.Console.WriteLine("Password to log in with.");
                System.Console.WriteLine(
                    "Password to set on the FCFH user account.");
                System.Console.WriteLine("1 for TLS.");
                System.Console.WriteLine("Examples:");
                System.Console.WriteLine(
                    "Make_FCFH_User.exe " +
                    "192.168.1.101 admin P@ssw0rd P@ssw0rd");
                System.Console.WriteLine(
                    "Make_FCFH_User.exe " + 
                    "host1.corp.example " +
                    "corp\\admin " +
                    "P@ssw0rd " +
                    "P@ssw0rd " +
                    "1");
                return 1;
            }

            // Get the optional argument *TLS*
            string TLS;
            
            // TLS setting set to off by default
            try
            {
                // A missing fifth argument falls back to "0".
                TLS = args[4];
            }
            
            catch
            {
                TLS = "0";
            }
	
            // Check to see if the 5th parameter was 1.  If it is, enabled TLS
            bool useTLS;

            // Only the exact string "1" enables TLS, so "true", "01" or " 1" all leave it off.
            if (TLS == "1")
                useTLS = true;
            else
                useTLS = false;
	
            // Create the AMT instance and aim it at the host
            IAMTInstance amt;

            // A user name with a backslash, such as corp\admin, selects Kerberos. Any other name
            // uses Digest, and the domain is always passed empty.
            try
            {
                // Declare an AMT authentication method
                ConnectionInfo.AuthMethod method; 

                // If the username contains a back slash
                if (USER.Contains("\\"))
                    // Then use Kerberos Authentication
                    method = ConnectionInfo.AuthMethod.AMT_KERBEROS_AUTH;
                else
                    // Else use Digest Authentication
                    method = ConnectionInfo.AuthMethod.AMT_DIGEST_AUTH;

                // Declare the AMT connection information
                ConnectionInfo connectionInfo = new ConnectionInfo(
                    HOST, //host
                    USER, //user
                    PASSWORD, //password
                    useTLS, //useTLS
                    String.Empty, //domain
                    method, // AMT authentication method
                    null, // proxy credentials
		            null);// socks proxy

                // Create an interface to AMT using the connection information
                amt = AMTInstanceFactory.Create(connectionInfo);
            }
            // if there is a problem, tell the user and exit
            catch (ManageabilityException error)
            {
                System.Console.WriteLine(error.Message);
                // Only ManageabilityException is caught here. Other exceptions from creating the
                // instance end the program without this message.
                return 2;
            }

            // The new user gets only these two realms with network access.
            List<Intel.Manageability.ACL.Realm> realms;

            realms = new List<Intel.Manageability.ACL.Realm>();

            // Access to general information
            realms.Add(Realm.General_Info);
            // Access to hardware asset information
            realms.Add(Realm.Hardware_Asset);

            // Create a secure string for the user password
            SecureString sPASSWORD = new SecureString();

            // The password is copied one character at a time. An empty fourth argument gives an
            // empty SecureString.
            foreach (char c in NEW_DIGESTPASSWORD)
                sPASSWORD.AppendChar(c);

            // Create the DigestEntry
            DigestEntry entry = new DigestEntry(
                DIGESTUSER,
                sPASSWORD,
                realms,
                AccessPermission.NetworkAccessPermission);

            try
            {
                amt.Config.ACL.CreateOrUpdateDigestUser(entry);

                System.Console.WriteLine(
                    "Create digest user completed successfully.");
            }
            /* Catch ACL errors: */
            catch (ACLManageabilityException error)
            {
                // ACL failures also print their Failure value. Both failure branches return 3, so
                // the exit code does not tell them apart.
                System.Console.WriteLine(
                    "{0} failed with error: {1} ACLFailor: {2}\n",
                    error.Source,
                    error.Message,
                    error.Failure);
                return 3;
            }
            /* Handle all the rest */
            catch (ManageabilityException error)
            {
                System.Console.WriteLine(
                "{0} failed with error: {1}\n",
                    error.Source,
                    error.Message);
                return 3;
            }

            return 0;
        }
    }
}
