using BugsHandler;
using Utilities;

namespace CyreZo
{
    public class SebringConstants
    {
        public const int SEBRING_ERROR_SUCCESS = 0x00;
        public const int SEBRING_ERROR_UNKNOWN = 0x01;
        public const int SEBRING_ERROR_OUTOFMEMORY = 0x02;
        public const int SEBRING_ERROR_INVALIDREQUEST = 0x04;

        /// <summary>
        /// Buffer sizes for the card's fixed-length fields include one terminator slot, so the
        /// usable text is one character shorter than the constant.
        /// </summary>
        public const int SEBRING_MAX_ADAP_STR_LEN = 61; // 60 Characters + 1 NULL terminator
        public const int SEBRING_MAX_STR_LEN = 33; // 32 Characters + 1 NULL terminator
        public const int SEBRING_MAX_BIG_STR_LEN = 256; // 255 Characters + 1 NULL terminator
        public const int SEBRING_MAX_MAC_STR_LEN = 13; // 12 Characters + 1 NULL terminator
        public const int SEBRING_MAX_PASSWORD_LEN = 13; // 12 Characters + 1 NULL terminator
        public const int SEBRING_MAX_USERNAME_LEN = 25; // 24 Characters + 1 NULL terminator
        public const int SEBRING_MAX_DOMAIN_LEN = 13; // 12 Characters + 1 NULL terminator
        public const int SEBRING_MAX_WEP_STR_LEN = 27; // 26 Characters + 1 NULL terminator
        public const int SEBRING_MAX_PPHRASE_STR_LEN = 14; // 13 Characters + 1 NULL terminator
        public const int SEBRING_MAX_IP_STR_LEN = 16; // IP address string is 16 including NULL terminator
        public const int SEBRING_MAC_BIN_LEN = 6; // 6 bytes long
        /// <summary>
        /// The raw key is 65, which holds sixty-four hex characters plus a terminator, while a
        /// passphrase must be between eight and sixty-four characters.
        /// </summary>
        public const int SEBRING_MAX_PSK_STR_LEN = 65;
        public const int SEBRING_MAX_PSK_PPHRASE_STR_LEN = 64;
        public const int SEBRING_MIN_PSK_PPHRASE_STR_LEN = 8;
        public const int SEBRING_MAX_CERT_BLOB_SIZE = 150;
        public const int SEBRING_MAX_1X_DOMAIN_LENGTH = 256;
        public const int SEBRING_MAX_PAC_AID = 64;
        public const int SEBRING_MAX_PAC_IID = 128;

        /// <summary>
        /// Declared uint because 0xFFFFFFFF does not fit in a signed int, whereas the disable value
        /// of zero does.
        /// </summary>
        public const uint CISCO_ENABLE_ALL = 0xFFFFFFFF;
        public const int CISCO_DISABLE_ALL = 0x00000000;

        public const int SEBRING_RESERVED_LEN = 210;
    }
}
