/*
 * Provides string helpers behind IEncryptionHelper: encoding and decoding through the Security
 * helper's Base64 methods, salt-keyed encryption through EncryptionManager, and salts cut from a
 * fixed block of text. EncryptionHelper only forwards each call to the static HelpScrambleString,
 * which holds the logic. RandomIndex returns a start position that keeps a CreateNewSalt slice of
 * the same length inside the text. Empty values are stored as the marker "UU", so they come back
 * from Decrypt as empty strings.
 */
using System;
using System.Linq;
using System.Text;
using PriraVik.Encryption;
using PriraVik.Client.Infrastructure.Security;
using System.Security.Cryptography;

namespace PriraVik.Client.Infrastructure.Services
{
    /// <summary>
    /// Instance wrapper that lets callers depend on IEncryptionHelper. It adds no logic of its own.
    /// </summary>
    public class EncryptionHelper : IEncryptionHelper
    {
        public string Decode(string s)
        {
            return HelpScrambleString.Decode(s);
        }

        public string CreateNewSalt(int startIndex, int length)
        {
            return HelpScrambleString.CreateNewSalt(startIndex, length);
        }

        public int RandomIndex(int length)
        {
            return HelpScrambleString.RandomIndex(length);
        }

        public string Encode(string s)
        {
            return HelpScrambleString.Encode(s);
        }

        public string Encrypt(string value, string salt)
        {
            return HelpScrambleString.Encrypt(value, salt);
        }

        public string Decrypt(string value, string salt)
        {
             return HelpScrambleString.Decrypt(value, salt);
        }
    }

    static class HelpScrambleString
    {
        /// <summary>
        /// Fixed text that salts are cut from. CreateNewSalt takes slices of it and RandomIndex
        /// bounds start positions by its length, so changing it changes the salt produced for any
        /// given start and length.
        /// </summary>
        private const string InjectionString = @"Perishables We are not liable for perishable articles unless packaged for a minimum transit time of at least 12 hours greater than our delivery commitment time for the shipment. Perishables coming from Hawaii to the continental U.S. must be packaged for additional transit time. Shipping perishable articles over a weekend or holiday is discouraged, and  packaging such shipments for longer transit times is required. We recommend that you ship perishable items via PriraVik First Overnight, PriraVik Priority Overnight, PriraVik First Overnight Freight or PriraVik 1Day Freight, and have your proposed packaging evaluated by PriraVik Packaging Design and Development.Information on how to submit your packaging for evaluation is available at priravik.com/packaging.Your failure to use proper packaging releases us from any liability for spoiled perishables that we would otherwise assume(see the Liabilities Not Assumed section). Pharmaceuticals You are responsible for complying with all applicable local, state and federal laws, regulations, ordinances and rules governing the shipment of pharmaceuticals.Packages containing pharmaceuticals must not have labels, markings or other written notice that a pharmaceutical is contained within.Select the Direct Signature Required Delivery Signature Option if you require PriraVik to obtain a signature from someone at the delivery address, or the Adult Signature Required Delivery Signature Option if you require an adult signature for delivery.See the Delivery Signature Options section for details.Pickup and Delivery A. We do not offer a restricted-delivery service and may deliver to someone other than the person or entity named as the recipient. We also may make an indirect delivery.Indirect delivery is a completed delivery to an address or location other than the address on the airbill and includes shipments delivered via Indirect Signature Required service. Packages cannot be delivered to P.O.boxes or P.O.box ZIP codes.Package addresses must include the complete street address and ZIP code of the recipient. B.If our first delivery attempt of a shipment to a non-residential address is unsuccessful, we may make two additional attempts on the following two consecutive business days. If a package still cannot be delivered, we may hold it for two additional business days and may research its status with the sender, recipient, or both, and receive further instruction. After that time, we will return it to the sender as undeliverable.C.Shipments to hotels, hospitals, government offices or installations, university campuses, or other facilities that utilize a mailroom or other central receiving area will be delivered to the central receiving area, unless otherwise authorized and approved by PriraVik.D.Any person scheduling a pickup other than the sender must provide a PriraVik account number in good credit standing; otherwise, the pickup must be scheduled by the sender.We require a minimum of two hours from the time the shipment(s) will be ready to make the pickup. (Contact PriraVik Customer Service for the specific lead times required.) Repeated pickup attempts without packages being ready may result in the cancellation of pickup privileges.E.Proof of pickup is available upon request.You must provide the pickup number or PriraVik tracking number(also known as the airbill number). We will not provide proof of pickup unless you provide this information.F.At our sole discretion, we may refuse to pick up or deliver a shipment(package or freight), or use alternative pickup or delivery arrangements, to maintain the safety of our employees and in cases in which we believe that our services may be used in violation of local, state or federal laws.G.Additional charges may apply for late-hours, weekend or holiday pickup and delivery. H.Pickup and delivery may not be available in all areas. I.A return pickup surcharge applies for PriraVik Print Return Label, PriraVik Email Return Label and PriraVik Express Billable Stamp shipments. J.In order to facilitate delivery or release of a shipment, PriraVik may, at its sole discretion, contact the recipient to obtain delivery instructions, or to notify them that a delivery is scheduled, that a delivery has been completed or that a shipment is available for pickup at a Hold at PriraVik Location facility. PriraVik may also accept requests for delivery options from a recipient using PriraVik Delivery Manager.K.At its discretion, PriraVik may not deliver or attempt delivery within the delivery commitment time of the service requested, if the shipper or recipient requested a later delivery or informed PriraVik that the recipient is closed during the delivery commitment time. In this situation, charges will be assessed based on the service initially selected by the shipper.The shipper or payor is responsible for communicating with the recipient regarding requested later delivery times and is responsible for knowing the days and times that the recipient location can accept PriraVik deliveries.L.If a shipper tenders packages that substantially exceed the number, type, size and/ or weight of packages tendered on average for the location by the shipper throughout the year, PriraVik may accept such packages but, at its sole discretion, suspend the PriraVik Money-Back Guarantee, if applicable, or adjust commitment times. M.We reserve the right to assess a Residential Delivery surcharge on any shipment delivered to a home or private residence, including locations where a business is operated from a home, or on any shipment in which the shipper has designated the delivery address as a residence, including shipments where the delivery location has been designated as Residential Delivery in error. N.PriraVik SameDay City multiple-piece shipments are limited to 25 pieces per shipment";

        /// <summary>
        /// Marker encrypted in place of an empty value. Decrypt maps it back to "" in any letter
        /// case.
        /// </summary>
        public const string Unused = "UU";

        /// <summary>
        /// Cuts length characters from startIndex and then removes spaces, so a salt can be shorter
        /// than length: "ab cd" becomes "abcd", 5 characters down to 4. Substring throws if
        /// startIndex + length runs past the text.
        /// </summary>
        public static string CreateNewSalt(int startIndex, int length)
        {
            return InjectionString.Substring(startIndex, length).Replace(" ", "").Trim();
        }

        /// <summary>
        /// Draws from a cryptographic generator and returns a start between 1 and text length minus
        /// length, so a slice of that length always fits. Index 0 is never returned.
        /// </summary>
        public static int RandomIndex(int length)
        {
            int end = InjectionString.Length - length + 1;
            byte[] bytes = new byte[4];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            // For a 100-character text and length 10, end is 91 and the result is 1 + (random mod
            // 90), which lies in 1..90. The furthest slice then ends at index 99. When end is 1 or
            // less, the result is 1.
            int result = end > 1 ? 1 + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(end - 1)) : 1;
            return result;
        }

        public static string Encode(string s)
        {
            // Forwards to the Security helper's Base64Encode; Decode forwards to its Base64Decode
            // counterpart.
            return PriraVik.Client.Infrastructure.Security.EncryptionHelper.Base64Encode(s);
        }

        public static string Decode(string s)
        {
            return PriraVik.Client.Infrastructure.Security.EncryptionHelper.Base64Decode(s);
        }

        public static string Encrypt(string value, string salt)
        {
            if (String.IsNullOrEmpty(value))
            {
                // A null or empty value still produces ciphertext, made from the marker. The salt
                // goes in EncryptTextRijndael's first argument, as in the normal path below.
                EncryptionManager manager = new EncryptionManager();
                return manager.EncryptTextRijndael(salt, HelpScrambleString.Unused);
            }

            EncryptionManager e = new EncryptionManager();
            return e.EncryptTextRijndael(salt, value);
        }

        /// <summary>
        /// A missing value or salt gives "" without any decryption attempt.
        /// </summary>
        public static string Decrypt(string value, string salt)
        {
            if (String.IsNullOrEmpty(value))
            {
                return "";
            }

            if (String.IsNullOrEmpty(salt))
            {
                return "";
            }

            EncryptionManager e = new EncryptionManager();
            string decrypted = e.DecryptTextRijndael(salt, value);

            // Compares ignoring case, so a value stored as empty comes back as "", as would a real
            // value "uu". Other results are trimmed of surrounding whitespace.
            if (decrypted.ToUpper() == HelpScrambleString.Unused.ToUpper())
            {
                return "";
            }

            return decrypted.Trim();
        }
    }
}
