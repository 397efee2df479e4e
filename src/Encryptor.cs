/*
 * Encrypts a user name and password with a Rijndael key and IV generated fresh for each instance,
 * then packs both ciphertexts with that key and IV into a WebReference.Login. The constructor must
 * set iv and k before calling Encrypt, because Encrypt reads those fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace LicMan
{
    class Encryptor : IDisposable
    {
        public byte[] IV { get { return iv; } }
        public byte[] K { get { return k; } }
        public byte[] P { get { return p; } }
        public byte[] C { get { return c; } }

        byte[] iv = null;
        byte[] k = null;
        byte[] p = null;
        byte[] c = null;

        RijndaelManaged rij = null;

        public Encryptor(string userName, string password)
        {
            rij = new RijndaelManaged();
            rij.GenerateIV();
            rij.GenerateKey();

            iv = rij.IV;
            k = rij.Key;

            // c holds the encrypted user name and p the encrypted password.
            c = Encrypt(userName);
            p = Encrypt(password);
        }

        public void Dispose()
        {
            try { if (rij != null) rij.Clear(); }
            catch { }

            rij = null;
        }

        byte[] Encrypt(string thing)
        {
            using (ICryptoTransform encryptor = rij.CreateEncryptor(k, iv))
            {
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(thing);
                        }
                    }

                    // The writer and crypto stream are closed by their using blocks before
                    // ToArray, which writes the final padded block; reading the stream earlier
                    // would lose it.
                    return msEncrypt.ToArray();
                }
            }
        }

        public static WebReference.Login Get(string customerID, string password)
        {
            using (Encryptor enc = new Encryptor(customerID, password))
            {
                WebReference.Login l = new WebReference.Login();
                l.C = enc.C;
                l.P = enc.P;
                l.I = enc.IV;
                l.K = enc.K;

                return l;
            }
        }
    }
}
