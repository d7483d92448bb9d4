/*
 * Holds one protected value in two linked forms: Xmlvalue, the text stored in XML, and Value, the
 * plain text. Setting Value encrypts it into Xmlvalue behind a fixed prefix. Setting Xmlvalue
 * clears the cached plain text, so the next read of Value decrypts again. Stored text without the
 * prefix is treated as plain and is rewritten into prefixed form on its first read.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public class PropertyProtector
    {
        /// <summary>
        /// Marks an Xmlvalue as encrypted; everything after the prefix is Base64 ciphertext for
        /// Encryptor.
        /// </summary>
        internal const string ProtectedPrefix = "SBFCode:";

        private string _xmlvalue;
        private string _value;

        public PropertyProtector(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }

        public string Xmlvalue
        {
            get
            {
                return _xmlvalue;
            }
            set
            {
                _xmlvalue = value;
                // Dropping the cache forces Value to be derived again from the new XML text.
                _value = null;
            }
        }

        public string Value
        {
            get
            {
                if (_value == null)
                {
                    if (Xmlvalue.StartsWith(ProtectedPrefix))
                    {
                        try
                        {
                            _value = Encryptor.Unprotect(Xmlvalue.Substring(ProtectedPrefix.Length));
                        }
                        catch (Exception e)
                        {
                            // The cache is set to empty rather than null, so later reads return an
                            // empty string instead of retrying and throwing again.
                            _value = string.Empty;
                            throw new PasswordProtectionException(
                                string.Format(
                                    "Can't decrypt {0} password: {1}. Please check the job file or specify the password again and then resave the job file.",
                                    PropertyName, e.Message), e);
                        }
                    }
                    else
                    {
                        // For plain stored text, the Value setter encrypts it into Xmlvalue, and
                        // that also clears _value, so the saved copy is put back as the cached
                        // result. For example, Xmlvalue "abc" becomes the prefix plus ciphertext
                        // while Value still returns "abc".
                        string saveValue = Xmlvalue;
                        Value = Xmlvalue; // moves plain text to encrypted form
                        _value = saveValue;
                    }
                }

                return _value;
            }
            set
            {
                _value = value;
                try
                {
                    // Null or empty plain text is stored as an empty string without the prefix,
                    // and it reads back as empty.
                    Xmlvalue = string.IsNullOrEmpty(_value)
                                   ? string.Empty
                                   : ProtectedPrefix + Encryptor.Protect(_value);
                }
                catch (Exception e)
                {
                    // On failure the plain text is kept in Xmlvalue so it can still be written
                    // out; this assignment clears the cache, so the next read of Value works from
                    // the XML text again.
                    Xmlvalue = _value;
                    throw new PasswordProtectionException(
                        string.Format("Can't encrypt {0} password: {1}. It will be saved as plain text.", PropertyName,
                                      e.Message), e);
                }
            }
        }
    }
}
