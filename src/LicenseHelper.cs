using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SeldaRen
{
    /// <summary>
    /// Trial counter and machine licence. The trial count and the activation code live in two
    /// small files under the user's application data folder. A code is valid only when it is an
    /// RSA/SHA256 signature of this machine's code that verifies against the public key below;
    /// the private key that signs codes is not part of the project.
    /// </summary>
    public static class LicenseHelper
    {
        public const int TrialCount = 100;

        private const string PublicKey = "<RSAKeyValue><Modulus>i4S40FUUvNFHfubOkcVkpZRDWST4zIqIAgFKzaAyZAof4f24HGbN7dcxZ6jYe7CB7Cyudn3CN8euMoSPYDN8YJinOi7Gndy7dDmbzAb86Seih7pQqjFhXjRInI9v7+hZIDaRgoobYwnF8HISzE8le1uOI4Kit8kSEQDiRjySzJjCYS9lwm9RF6x7m3ZhGOKsyNKukNwvuIgrMl+jEJgx+mi9O24CvPdzkPh/MUDYUk1k+tPdLuZGauEqGTJgke1vbCtekEYEH2WLKxNTdo6g6Buq7lWSxOv1MNeGOLCFD5gRNgy2Z/RVzS+EB6EHjBwztlXJvVnWJ0Sw0aACNPA/Vw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SeldaRen");
        private static string TrialFile => Path.Combine(Folder, "trial.dat");
        private static string LicenseFile => Path.Combine(Folder, "license.dat");

        /// <summary>
        /// This machine's code: the first 16 hex digits of a SHA256 of the machine name and the
        /// processor count, in groups of four, e.g. 1A2B-3C4D-5E6F-7A8B.
        /// </summary>
        public static string GetMachineCode()
        {
            using (var sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount));
                string hex = BitConverter.ToString(h, 0, 8).Replace("-", "");
                return $"{hex.Substring(0, 4)}-{hex.Substring(4, 4)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}";
            }
        }

        public static bool IsLicensed()
        {
            return File.Exists(LicenseFile) && Verify(File.ReadAllText(LicenseFile));
        }

        /// <summary>
        /// Uses left of the trial, 0 when spent, or -1 once this machine is licensed. A missing
        /// file is a fresh trial; anything unreadable counts as spent.
        /// </summary>
        public static int GetRemainingCount()
        {
            if (IsLicensed()) return -1;
            if (!File.Exists(TrialFile)) return TrialCount;
            int rem;
            if (!int.TryParse(File.ReadAllText(TrialFile).Trim(), out rem)) return 0;
            return Math.Max(0, Math.Min(TrialCount, rem));
        }

        /// <summary>
        /// Spends one trial use. Returns false when the trial is spent; a licensed machine spends
        /// nothing.
        /// </summary>
        public static bool TryUse()
        {
            int rem = GetRemainingCount();
            if (rem < 0) return true;
            if (rem == 0) return false;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(TrialFile, (rem - 1).ToString());
            return true;
        }

        /// <summary>
        /// Keeps the code only when it verifies for this machine.
        /// </summary>
        public static bool Activate(string code)
        {
            if (!Verify(code)) return false;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(LicenseFile, code.Trim());
            return true;
        }

        private static bool Verify(string code)
        {
            try
            {
                byte[] sig = Convert.FromBase64String(code.Trim());
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(GetMachineCode()), sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }
    }
}
