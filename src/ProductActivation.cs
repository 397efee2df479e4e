/*
 * Builds a WebReference.Service with proxy settings and attaches encrypted login data only when
 * the customer ID is non-empty.
 */
using System;

namespace LicMan
{
    static class ProductActivation
    {
        public static WebReference.Service GetInstance(string customerID, string password)
        {
            WebReference.Service s = new WebReference.Service();
            Program.SetProxy(s);

            if (!String.IsNullOrEmpty(customerID))
            {
                s.LoginValue = Encryptor.Get(customerID, password);
            }

            return s;
        }
    }
}
