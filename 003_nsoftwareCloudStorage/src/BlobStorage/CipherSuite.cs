using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;

namespace BlobStorage
{    
    internal sealed class CipherSuite
    {
        /*
		BEGIN PRIVATE definitions
		*/
		
		// cipher suite master list (indexed by cipher suite number)
		private static Hashtable suitesByNumber = new Hashtable();

		// cipher suites offered by default (no anonymous suites)
	    private static ObjectList defaultSuites = new ObjectList();

		// names of the cipher suites indexed by cipher suite number
		private static Hashtable suiteNames = BuildSuiteNames();

		// names of the cipher suites permitted when the restricted list is requested
		private static ObjectList allowedNames = BuildAllowedNames();
		/*
        END PRIVATE definitions
        */

        // inner MAC pad used with MD5
        public static byte[] Md5Pad1 = {
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36
        };

        // inner MAC pad used with other hashes
		public static byte[] ShaPad1 = { 
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36,
		    0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36, 0x36
        };
        
        // outer MAC pad used with MD5
		public static byte[] Md5Pad2 = { 
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C,
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C,
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C,
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C
        };

        // outer MAC pad used with other hashes
		public static byte[] ShaPad2 = { 
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C,
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C,
		    0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C, 0x5C
	    };

        // supported cipher suites
        internal static CipherSuite Aes128GcmSha256;
        internal static CipherSuite Aes256GcmSha384;
        internal static CipherSuite Chacha20Poly1305Sha256;
        internal static CipherSuite DheRsaAes256CbcSha256;
        internal static CipherSuite DheDssAes256CbcSha256;
        internal static CipherSuite DheRsaAes256CbcSha;
        internal static CipherSuite DheDssAes256CbcSha;
        internal static CipherSuite DheRsaAes128CbcSha256;
        internal static CipherSuite DheDssAes128CbcSha256;
        internal static CipherSuite DheRsaAes128CbcSha;
        internal static CipherSuite DheDssAes128CbcSha;
        internal static CipherSuite DheRsa3DesEdeCbcSha;
        internal static CipherSuite DheDss3DesEdeCbcSha;
        internal static CipherSuite DheRsaDesCbcSha;
        internal static CipherSuite DheDssDesCbcSha;
        internal static CipherSuite DheDssExportDes40CbcSha;
        internal static CipherSuite DheRsaExportDes40CbcSha;
        internal static CipherSuite RsaAes256CbcSha256;
        internal static CipherSuite DhAnonAes256CbcSha256;
        internal static CipherSuite RsaAes256CbcSha;
        internal static CipherSuite DhAnonAes256CbcSha;
        internal static CipherSuite RsaAes128CbcSha256;
        internal static CipherSuite DhAnonAes128CbcSha256;
        internal static CipherSuite RsaAes128CbcSha;
        internal static CipherSuite DhAnonAes128CbcSha;
        internal static CipherSuite Rsa3DesEdeCbcSha;
        internal static CipherSuite DhAnon3DesEdeCbcSha;
        internal static CipherSuite RsaDesCbcSha;
        internal static CipherSuite DhAnonDesCbcSha;
        internal static CipherSuite RsaExportDes40CbcSha;
        internal static CipherSuite DhAnonExportDes40CbcSha;
        internal static CipherSuite RsaRc4128Md5;
        internal static CipherSuite RsaRc4128Sha;
        internal static CipherSuite DhAnonRc4128Md5;
        internal static CipherSuite RsaAes128GcmSha256;
        internal static CipherSuite RsaAes256GcmSha384;
        internal static CipherSuite DheRsaAes128GcmSha256;
        internal static CipherSuite DheRsaAes256GcmSha384;
        internal static CipherSuite DhRsaAes128GcmSha256;
        internal static CipherSuite DhRsaAes256GcmSha384;
        internal static CipherSuite DheDssAes128GcmSha256;
        internal static CipherSuite DheDssAes256GcmSha384;
        internal static CipherSuite DhDssAes128GcmSha256;
        internal static CipherSuite DhDssAes256GcmSha384;
        internal static CipherSuite DhAnonAes128GcmSha256;
        internal static CipherSuite DhAnonAes256GcmSha384;
        internal static CipherSuite EcdhEcdsa3DesEdeCbcSha;
        internal static CipherSuite EcdhEcdsaAes128CbcSha;
        internal static CipherSuite EcdhEcdsaAes256CbcSha;
        internal static CipherSuite EcdheEcdsa3DesEdeCbcSha;
        internal static CipherSuite EcdheEcdsaAes128CbcSha;
        internal static CipherSuite EcdheEcdsaAes256CbcSha;
        internal static CipherSuite EcdhRsa3DesEdeCbcSha;
        internal static CipherSuite EcdhRsaAes128CbcSha;
        internal static CipherSuite EcdhRsaAes256CbcSha;
        internal static CipherSuite EcdheRsa3DesEdeCbcSha;
        internal static CipherSuite EcdheRsaAes128CbcSha;
        internal static CipherSuite EcdheRsaAes256CbcSha;
        internal static CipherSuite EcdhAnon3DesEdeCbcSha;
        internal static CipherSuite EcdhAnonAes128CbcSha;
        internal static CipherSuite EcdhAnonAes256CbcSha;
        internal static CipherSuite EcdheEcdsaAes128CbcSha256;
        internal static CipherSuite EcdheEcdsaAes256CbcSha384;
        internal static CipherSuite EcdhEcdsaAes128CbcSha256;
        internal static CipherSuite EcdhEcdsaAes256CbcSha384;
        internal static CipherSuite EcdheRsaAes128CbcSha256;
        internal static CipherSuite EcdheRsaAes256CbcSha384;
        internal static CipherSuite EcdhRsaAes128CbcSha256;
        internal static CipherSuite EcdhRsaAes256CbcSha384;
        internal static CipherSuite EcdheEcdsaAes128GcmSha256;
        internal static CipherSuite EcdheEcdsaAes256GcmSha384;
        internal static CipherSuite EcdhEcdsaAes128GcmSha256;
        internal static CipherSuite EcdhEcdsaAes256GcmSha384;
        internal static CipherSuite EcdheRsaAes128GcmSha256;
        internal static CipherSuite EcdheRsaAes256GcmSha384;
        internal static CipherSuite EcdhRsaAes128GcmSha256;
        internal static CipherSuite EcdhRsaAes256GcmSha384;

        // returns a human-readable string of the given cipher suite
        internal static string GetDisplayName(int number) {
            string text = (string) ThreadUtil.m(suiteNames, (object)number);

            if (StringUtil.IsNullOrEmpty(text)) {
                text = "Unknown (" + number + ")";
            }

            return text;
        }

        // names of the cipher suites permitted in the restricted list
        internal static ObjectList BuildAllowedNames()
        {
	        ObjectList list = new ObjectList();

	        list.Add((object) "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384");
            list.Add((object) "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384");
            list.Add((object) "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA");
            list.Add((object) "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA");
            list.Add((object) "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256");
            list.Add((object) "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256");
            list.Add((object) "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA");
            list.Add((object) "TLS_RSA_WITH_3DES_EDE_CBC_SHA");
            list.Add((object) "TLS_RSA_WITH_AES_128_CBC_SHA256");
            list.Add((object) "TLS_RSA_WITH_AES_128_GCM_SHA256");
            list.Add((object) "TLS_RSA_WITH_AES_256_CBC_SHA");
            list.Add((object) "TLS_RSA_WITH_AES_256_CBC_SHA256");
            list.Add((object) "TLS_RSA_WITH_AES_256_GCM_SHA384");
	        list.Add((object) "TLS_AES_128_GCM_SHA256");
	        list.Add((object) "TLS_AES_256_GCM_SHA384");
	        return list;
        }

        // display names of all known cipher suites, keyed by cipher suite number
        internal static Hashtable BuildSuiteNames()
        {
            Hashtable names = new Hashtable();
            ThreadUtil.i(names, 0x0001, "TLS_RSA_WITH_NULL_MD5 (0x0001)");
            ThreadUtil.i(names, 0x0002, "TLS_RSA_WITH_NULL_SHA (0x0002)");
            ThreadUtil.i(names, 0x0003, "TLS_RSA_EXPORT_WITH_RC4_40_MD5 (0x0003)");
            ThreadUtil.i(names, 0x0004, "TLS_RSA_WITH_RC4_128_MD5 (0x0004)");
            ThreadUtil.i(names, 0x0005, "TLS_RSA_WITH_RC4_128_SHA (0x0005)");
            ThreadUtil.i(names, 0x0006, "TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 (0x0006)");
            ThreadUtil.i(names, 0x0007, "TLS_RSA_WITH_IDEA_CBC_SHA (0x0007)");
            ThreadUtil.i(names, 0x0008, "TLS_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0008)");
            ThreadUtil.i(names, 0x0009, "TLS_RSA_WITH_DES_CBC_SHA (0x0009)");
            ThreadUtil.i(names, 0x000a, "TLS_RSA_WITH_3DES_EDE_CBC_SHA (0x000a)");
            ThreadUtil.i(names, 0x000b, "TLS_DH_DSS_EXPORT_WITH_DES40_CBC_SHA (0x000b)");
            ThreadUtil.i(names, 0x000c, "TLS_DH_DSS_WITH_DES_CBC_SHA (0x000c)");
            ThreadUtil.i(names, 0x000d, "TLS_DH_DSS_WITH_3DES_EDE_CBC_SHA (0x000d)");
            ThreadUtil.i(names, 0x000e, "TLS_DH_RSA_EXPORT_WITH_DES40_CBC_SHA (0x000e)");
            ThreadUtil.i(names, 0x000f, "TLS_DH_RSA_WITH_DES_CBC_SHA (0x000f)");
            ThreadUtil.i(names, 0x0010, "TLS_DH_RSA_WITH_3DES_EDE_CBC_SHA (0x0010)");
            ThreadUtil.i(names, 0x0011, "TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA (0x0011)");
            ThreadUtil.i(names, 0x0012, "TLS_DHE_DSS_WITH_DES_CBC_SHA (0x0012)");
            ThreadUtil.i(names, 0x0013, "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA (0x0013)");
            ThreadUtil.i(names, 0x0014, "TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0014)");
            ThreadUtil.i(names, 0x0015, "TLS_DHE_RSA_WITH_DES_CBC_SHA (0x0015)");
            ThreadUtil.i(names, 0x0016, "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA (0x0016)");
            ThreadUtil.i(names, 0x0017, "TLS_DH_anon_EXPORT_WITH_RC4_40_MD5 (0x0017)");
            ThreadUtil.i(names, 0x0018, "TLS_DH_anon_WITH_RC4_128_MD5 (0x0018)");
            ThreadUtil.i(names, 0x0019, "TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA (0x0019)");
            ThreadUtil.i(names, 0x001a, "TLS_DH_anon_WITH_DES_CBC_SHA (0x001a)");
            ThreadUtil.i(names, 0x001b, "TLS_DH_anon_WITH_3DES_EDE_CBC_SHA (0x001b)");
            ThreadUtil.i(names, 0x001c, "SSL_FORTEZZA_KEA_WITH_NULL_SHA (0x001c)");
            ThreadUtil.i(names, 0x001d, "SSL_FORTEZZA_KEA_WITH_FORTEZZA_CBC_SHA (0x001d)");
            ThreadUtil.i(names, 0x001e, "TLS_KRB5_WITH_DES_CBC_SHA (0x001e)");
            ThreadUtil.i(names, 0x001f, "TLS_KRB5_WITH_3DES_EDE_CBC_SHA (0x001f)");
            ThreadUtil.i(names, 0x0020, "TLS_KRB5_WITH_RC4_128_SHA (0x0020)");
            ThreadUtil.i(names, 0x0021, "TLS_KRB5_WITH_IDEA_CBC_SHA (0x0021)");
            ThreadUtil.i(names, 0x0022, "TLS_KRB5_WITH_DES_CBC_MD5 (0x0022)");
            ThreadUtil.i(names, 0x0023, "TLS_KRB5_WITH_3DES_EDE_CBC_MD5 (0x0023)");
            ThreadUtil.i(names, 0x0024, "TLS_KRB5_WITH_RC4_128_MD5 (0x0024)");
            ThreadUtil.i(names, 0x0025, "TLS_KRB5_WITH_IDEA_CBC_MD5 (0x0025)");
            ThreadUtil.i(names, 0x0026, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_SHA (0x0026)");
            ThreadUtil.i(names, 0x0027, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_SHA (0x0027)");
            ThreadUtil.i(names, 0x0028, "TLS_KRB5_EXPORT_WITH_RC4_40_SHA (0x0028)");
            ThreadUtil.i(names, 0x0029, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_MD5 (0x0029)");
            ThreadUtil.i(names, 0x002a, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_MD5 (0x002a)");
            ThreadUtil.i(names, 0x002b, "TLS_KRB5_EXPORT_WITH_RC4_40_MD5 (0x002b)");
            ThreadUtil.i(names, 0x002c, "TLS_PSK_WITH_NULL_SHA (0x002c)");
            ThreadUtil.i(names, 0x002d, "TLS_DHE_PSK_WITH_NULL_SHA (0x002d)");
            ThreadUtil.i(names, 0x002e, "TLS_RSA_PSK_WITH_NULL_SHA (0x002e)");
            ThreadUtil.i(names, 0x002f, "TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)");
            ThreadUtil.i(names, 0x0030, "TLS_DH_DSS_WITH_AES_128_CBC_SHA (0x0030)");
            ThreadUtil.i(names, 0x0031, "TLS_DH_RSA_WITH_AES_128_CBC_SHA (0x0031)");
            ThreadUtil.i(names, 0x0032, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA (0x0032)");
            ThreadUtil.i(names, 0x0033, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA (0x0033)");
            ThreadUtil.i(names, 0x0034, "TLS_DH_anon_WITH_AES_128_CBC_SHA (0x0034)");
            ThreadUtil.i(names, 0x0035, "TLS_RSA_WITH_AES_256_CBC_SHA (0x0035)");
            ThreadUtil.i(names, 0x0036, "TLS_DH_DSS_WITH_AES_256_CBC_SHA (0x0036)");
            ThreadUtil.i(names, 0x0037, "TLS_DH_RSA_WITH_AES_256_CBC_SHA (0x0037)");
            ThreadUtil.i(names, 0x0038, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA (0x0038)");
            ThreadUtil.i(names, 0x0039, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA (0x0039)");
            ThreadUtil.i(names, 0x003a, "TLS_DH_anon_WITH_AES_256_CBC_SHA (0x003a)");
            ThreadUtil.i(names, 0x003b, "TLS_RSA_WITH_NULL_SHA256 (0x003b)");
            ThreadUtil.i(names, 0x003c, "TLS_RSA_WITH_AES_128_CBC_SHA256 (0x003c)");
            ThreadUtil.i(names, 0x003d, "TLS_RSA_WITH_AES_256_CBC_SHA256 (0x003d)");
            ThreadUtil.i(names, 0x003e, "TLS_DH_DSS_WITH_AES_128_CBC_SHA256 (0x003e)");
            ThreadUtil.i(names, 0x003f, "TLS_DH_RSA_WITH_AES_128_CBC_SHA256 (0x003f)");
            ThreadUtil.i(names, 0x0040, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 (0x0040)");
            ThreadUtil.i(names, 0x0041, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0041)");
            ThreadUtil.i(names, 0x0042, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0042)");
            ThreadUtil.i(names, 0x0043, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0043)");
            ThreadUtil.i(names, 0x0044, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0044)");
            ThreadUtil.i(names, 0x0045, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0045)");
            ThreadUtil.i(names, 0x0046, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA (0x0046)");
            ThreadUtil.i(names, 0x0060, "TLS_RSA_EXPORT1024_WITH_RC4_56_MD5 (0x0060)");
            ThreadUtil.i(names, 0x0061, "TLS_RSA_EXPORT1024_WITH_RC2_CBC_56_MD5 (0x0061)");
            ThreadUtil.i(names, 0x0062, "TLS_RSA_EXPORT1024_WITH_DES_CBC_SHA (0x0062)");
            ThreadUtil.i(names, 0x0063, "TLS_DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA (0x0063)");
            ThreadUtil.i(names, 0x0064, "TLS_RSA_EXPORT1024_WITH_RC4_56_SHA (0x0064)");
            ThreadUtil.i(names, 0x0065, "TLS_DHE_DSS_EXPORT1024_WITH_RC4_56_SHA (0x0065)");
            ThreadUtil.i(names, 0x0066, "TLS_DHE_DSS_WITH_RC4_128_SHA (0x0066)");
            ThreadUtil.i(names, 0x0067, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 (0x0067)");
            ThreadUtil.i(names, 0x0068, "TLS_DH_DSS_WITH_AES_256_CBC_SHA256 (0x0068)");
            ThreadUtil.i(names, 0x0069, "TLS_DH_RSA_WITH_AES_256_CBC_SHA256 (0x0069)");
            ThreadUtil.i(names, 0x006a, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 (0x006a)");
            ThreadUtil.i(names, 0x006b, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 (0x006b)");
            ThreadUtil.i(names, 0x006c, "TLS_DH_anon_WITH_AES_128_CBC_SHA256 (0x006c)");
            ThreadUtil.i(names, 0x006d, "TLS_DH_anon_WITH_AES_256_CBC_SHA256 (0x006d)");
            ThreadUtil.i(names, 0x0080, "TLS_GOSTR341094_WITH_28147_CNT_IMIT (0x0080)");
            ThreadUtil.i(names, 0x0081, "TLS_GOSTR341001_WITH_28147_CNT_IMIT (0x0081)");
            ThreadUtil.i(names, 0x0082, "TLS_GOSTR341094_WITH_NULL_GOSTR3411 (0x0082)");
            ThreadUtil.i(names, 0x0083, "TLS_GOSTR341001_WITH_NULL_GOSTR3411 (0x0083)");
            ThreadUtil.i(names, 0x0084, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0084)");
            ThreadUtil.i(names, 0x0085, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0085)");
            ThreadUtil.i(names, 0x0086, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0086)");
            ThreadUtil.i(names, 0x0087, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0087)");
            ThreadUtil.i(names, 0x0088, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0088)");
            ThreadUtil.i(names, 0x0089, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA (0x0089)");
            ThreadUtil.i(names, 0x008a, "TLS_PSK_WITH_RC4_128_SHA (0x008a)");
            ThreadUtil.i(names, 0x008b, "TLS_PSK_WITH_3DES_EDE_CBC_SHA (0x008b)");
            ThreadUtil.i(names, 0x008c, "TLS_PSK_WITH_AES_128_CBC_SHA (0x008c)");
            ThreadUtil.i(names, 0x008d, "TLS_PSK_WITH_AES_256_CBC_SHA (0x008d)");
            ThreadUtil.i(names, 0x008e, "TLS_DHE_PSK_WITH_RC4_128_SHA (0x008e)");
            ThreadUtil.i(names, 0x008f, "TLS_DHE_PSK_WITH_3DES_EDE_CBC_SHA (0x008f)");
            ThreadUtil.i(names, 0x0090, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA (0x0090)");
            ThreadUtil.i(names, 0x0091, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA (0x0091)");
            ThreadUtil.i(names, 0x0092, "TLS_RSA_PSK_WITH_RC4_128_SHA (0x0092)");
            ThreadUtil.i(names, 0x0093, "TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA (0x0093)");
            ThreadUtil.i(names, 0x0094, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA (0x0094)");
            ThreadUtil.i(names, 0x0095, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA (0x0095)");
            ThreadUtil.i(names, 0x0096, "TLS_RSA_WITH_SEED_CBC_SHA (0x0096)");
            ThreadUtil.i(names, 0x0097, "TLS_DH_DSS_WITH_SEED_CBC_SHA (0x0097)");
            ThreadUtil.i(names, 0x0098, "TLS_DH_RSA_WITH_SEED_CBC_SHA (0x0098)");
            ThreadUtil.i(names, 0x0099, "TLS_DHE_DSS_WITH_SEED_CBC_SHA (0x0099)");
            ThreadUtil.i(names, 0x009a, "TLS_DHE_RSA_WITH_SEED_CBC_SHA (0x009a)");
            ThreadUtil.i(names, 0x009b, "TLS_DH_anon_WITH_SEED_CBC_SHA (0x009b)");
            ThreadUtil.i(names, 0x009c, "TLS_RSA_WITH_AES_128_GCM_SHA256 (0x009c)");
            ThreadUtil.i(names, 0x009d, "TLS_RSA_WITH_AES_256_GCM_SHA384 (0x009d)");
            ThreadUtil.i(names, 0x009e, "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 (0x009e)");
            ThreadUtil.i(names, 0x009f, "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 (0x009f)");
            ThreadUtil.i(names, 0x00a0, "TLS_DH_RSA_WITH_AES_128_GCM_SHA256 (0x00a0)");
            ThreadUtil.i(names, 0x00a1, "TLS_DH_RSA_WITH_AES_256_GCM_SHA384 (0x00a1)");
            ThreadUtil.i(names, 0x00a2, "TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 (0x00a2)");
            ThreadUtil.i(names, 0x00a3, "TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 (0x00a3)");
            ThreadUtil.i(names, 0x00a4, "TLS_DH_DSS_WITH_AES_128_GCM_SHA256 (0x00a4)");
            ThreadUtil.i(names, 0x00a5, "TLS_DH_DSS_WITH_AES_256_GCM_SHA384 (0x00a5)");
            ThreadUtil.i(names, 0x00a6, "TLS_DH_anon_WITH_AES_128_GCM_SHA256 (0x00a6)");
            ThreadUtil.i(names, 0x00a7, "TLS_DH_anon_WITH_AES_256_GCM_SHA384 (0x00a7)");
            ThreadUtil.i(names, 0x00a8, "TLS_PSK_WITH_AES_128_GCM_SHA256 (0x00a8)");
            ThreadUtil.i(names, 0x00a9, "TLS_PSK_WITH_AES_256_GCM_SHA384 (0x00a9)");
            ThreadUtil.i(names, 0x00aa, "TLS_DHE_PSK_WITH_AES_128_GCM_SHA256 (0x00aa)");
            ThreadUtil.i(names, 0x00ab, "TLS_DHE_PSK_WITH_AES_256_GCM_SHA384 (0x00ab)");
            ThreadUtil.i(names, 0x00ac, "TLS_RSA_PSK_WITH_AES_128_GCM_SHA256 (0x00ac)");
            ThreadUtil.i(names, 0x00ad, "TLS_RSA_PSK_WITH_AES_256_GCM_SHA384 (0x00ad)");
            ThreadUtil.i(names, 0x00ae, "TLS_PSK_WITH_AES_128_CBC_SHA256 (0x00ae)");
            ThreadUtil.i(names, 0x00af, "TLS_PSK_WITH_AES_256_CBC_SHA384 (0x00af)");
            ThreadUtil.i(names, 0x00b0, "TLS_PSK_WITH_NULL_SHA256 (0x00b0)");
            ThreadUtil.i(names, 0x00b1, "TLS_PSK_WITH_NULL_SHA384 (0x00b1)");
            ThreadUtil.i(names, 0x00b2, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA256 (0x00b2)");
            ThreadUtil.i(names, 0x00b3, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA384 (0x00b3)");
            ThreadUtil.i(names, 0x00b4, "TLS_DHE_PSK_WITH_NULL_SHA256 (0x00b4)");
            ThreadUtil.i(names, 0x00b5, "TLS_DHE_PSK_WITH_NULL_SHA384 (0x00b5)");
            ThreadUtil.i(names, 0x00b6, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA256 (0x00b6)");
            ThreadUtil.i(names, 0x00b7, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA384 (0x00b7)");
            ThreadUtil.i(names, 0x00b8, "TLS_RSA_PSK_WITH_NULL_SHA256 (0x00b8)");
            ThreadUtil.i(names, 0x00b9, "TLS_RSA_PSK_WITH_NULL_SHA384 (0x00b9)");
            ThreadUtil.i(names, 0x00ba, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00ba)");
            ThreadUtil.i(names, 0x00bb, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bb)");
            ThreadUtil.i(names, 0x00bc, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00bc)");
            ThreadUtil.i(names, 0x00bd, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bd)");
            ThreadUtil.i(names, 0x00be, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00be)");
            ThreadUtil.i(names, 0x00bf, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA256 (0x00bf)");
            ThreadUtil.i(names, 0x00c0, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c0)");
            ThreadUtil.i(names, 0x00c1, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c1)");
            ThreadUtil.i(names, 0x00c2, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c2)");
            ThreadUtil.i(names, 0x00c3, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c3)");
            ThreadUtil.i(names, 0x00c4, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c4)");
            ThreadUtil.i(names, 0x00c5, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA256 (0x00c5)");
            ThreadUtil.i(names, 0xc001, "TLS_ECDH_ECDSA_WITH_NULL_SHA (0xc001)");
            ThreadUtil.i(names, 0xc002, "TLS_ECDH_ECDSA_WITH_RC4_128_SHA (0xc002)");
            ThreadUtil.i(names, 0xc003, "TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc003)");
            ThreadUtil.i(names, 0xc004, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA (0xc004)");
            ThreadUtil.i(names, 0xc005, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA (0xc005)");
            ThreadUtil.i(names, 0xc006, "TLS_ECDHE_ECDSA_WITH_NULL_SHA (0xc006)");
            ThreadUtil.i(names, 0xc007, "TLS_ECDHE_ECDSA_WITH_RC4_128_SHA (0xc007)");
            ThreadUtil.i(names, 0xc008, "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc008)");
            ThreadUtil.i(names, 0xc009, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA (0xc009)");
            ThreadUtil.i(names, 0xc00a, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA (0xc00a)");
            ThreadUtil.i(names, 0xc00b, "TLS_ECDH_RSA_WITH_NULL_SHA (0xc00b)");
            ThreadUtil.i(names, 0xc00c, "TLS_ECDH_RSA_WITH_RC4_128_SHA (0xc00c)");
            ThreadUtil.i(names, 0xc00d, "TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA (0xc00d)");
            ThreadUtil.i(names, 0xc00e, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA (0xc00e)");
            ThreadUtil.i(names, 0xc00f, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA (0xc00f)");
            ThreadUtil.i(names, 0xc010, "TLS_ECDHE_RSA_WITH_NULL_SHA (0xc010)");
            ThreadUtil.i(names, 0xc011, "TLS_ECDHE_RSA_WITH_RC4_128_SHA (0xc011)");
            ThreadUtil.i(names, 0xc012, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA (0xc012)");
            ThreadUtil.i(names, 0xc013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (0xc013)");
            ThreadUtil.i(names, 0xc014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (0xc014)");
            ThreadUtil.i(names, 0xc015, "TLS_ECDH_anon_WITH_NULL_SHA (0xc015)");
            ThreadUtil.i(names, 0xc016, "TLS_ECDH_anon_WITH_RC4_128_SHA (0xc016)");
            ThreadUtil.i(names, 0xc017, "TLS_ECDH_anon_WITH_3DES_EDE_CBC_SHA (0xc017)");
            ThreadUtil.i(names, 0xc018, "TLS_ECDH_anon_WITH_AES_128_CBC_SHA (0xc018)");
            ThreadUtil.i(names, 0xc019, "TLS_ECDH_anon_WITH_AES_256_CBC_SHA (0xc019)");
            ThreadUtil.i(names, 0xc01a, "TLS_SRP_SHA_WITH_3DES_EDE_CBC_SHA (0xc01a)");
            ThreadUtil.i(names, 0xc01b, "TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA (0xc01b)");
            ThreadUtil.i(names, 0xc01c, "TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA (0xc01c)");
            ThreadUtil.i(names, 0xc01d, "TLS_SRP_SHA_WITH_AES_128_CBC_SHA (0xc01d)");
            ThreadUtil.i(names, 0xc01e, "TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA (0xc01e)");
            ThreadUtil.i(names, 0xc01f, "TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA (0xc01f)");
            ThreadUtil.i(names, 0xc020, "TLS_SRP_SHA_WITH_AES_256_CBC_SHA (0xc020)");
            ThreadUtil.i(names, 0xc021, "TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA (0xc021)");
            ThreadUtil.i(names, 0xc022, "TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA (0xc022)");
            ThreadUtil.i(names, 0xc023, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 (0xc023)");
            ThreadUtil.i(names, 0xc024, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 (0xc024)");
            ThreadUtil.i(names, 0xc025, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 (0xc025)");
            ThreadUtil.i(names, 0xc026, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 (0xc026)");
            ThreadUtil.i(names, 0xc027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (0xc027)");
            ThreadUtil.i(names, 0xc028, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (0xc028)");
            ThreadUtil.i(names, 0xc029, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 (0xc029)");
            ThreadUtil.i(names, 0xc02a, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 (0xc02a)");
            ThreadUtil.i(names, 0xc02b, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02b)");
            ThreadUtil.i(names, 0xc02c, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02c)");
            ThreadUtil.i(names, 0xc02d, "TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02d)");
            ThreadUtil.i(names, 0xc02e, "TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02e)");
            ThreadUtil.i(names, 0xc02f, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (0xc02f)");
            ThreadUtil.i(names, 0xc030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (0xc030)");
            ThreadUtil.i(names, 0xc031, "TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 (0xc031)");
            ThreadUtil.i(names, 0xc032, "TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 (0xc032)");
            ThreadUtil.i(names, 0xc033, "TLS_ECDHE_PSK_WITH_RC4_128_SHA (0xc033)");
            ThreadUtil.i(names, 0xc034, "TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA (0xc034)");
            ThreadUtil.i(names, 0xc035, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA (0xc035)");
            ThreadUtil.i(names, 0xc036, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA (0xc036)");
            ThreadUtil.i(names, 0xc037, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256 (0xc037)");
            ThreadUtil.i(names, 0xc038, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384 (0xc038)");
            ThreadUtil.i(names, 0xc039, "TLS_ECDHE_PSK_WITH_NULL_SHA (0xc039)");
            ThreadUtil.i(names, 0xc03a, "TLS_ECDHE_PSK_WITH_NULL_SHA256 (0xc03a)");
            ThreadUtil.i(names, 0xc03b, "TLS_ECDHE_PSK_WITH_NULL_SHA384 (0xc03b)");
            ThreadUtil.i(names, 0xc03c, "TLS_RSA_WITH_ARIA_128_CBC_SHA256 (0xc03c)");
            ThreadUtil.i(names, 0xc03d, "TLS_RSA_WITH_ARIA_256_CBC_SHA384 (0xc03d)");
            ThreadUtil.i(names, 0xc03e, "TLS_DH_DSS_WITH_ARIA_128_CBC_SHA256 (0xc03e)");
            ThreadUtil.i(names, 0xc03f, "TLS_DH_DSS_WITH_ARIA_256_CBC_SHA384 (0xc03f)");
            ThreadUtil.i(names, 0xc040, "TLS_DH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc040)");
            ThreadUtil.i(names, 0xc041, "TLS_DH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc041)");
            ThreadUtil.i(names, 0xc042, "TLS_DHE_DSS_WITH_ARIA_128_CBC_SHA256 (0xc042)");
            ThreadUtil.i(names, 0xc043, "TLS_DHE_DSS_WITH_ARIA_256_CBC_SHA384 (0xc043)");
            ThreadUtil.i(names, 0xc044, "TLS_DHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc044)");
            ThreadUtil.i(names, 0xc045, "TLS_DHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc045)");
            ThreadUtil.i(names, 0xc046, "TLS_DH_anon_WITH_ARIA_128_CBC_SHA256 (0xc046)");
            ThreadUtil.i(names, 0xc047, "TLS_DH_anon_WITH_ARIA_256_CBC_SHA384 (0xc047)");
            ThreadUtil.i(names, 0xc048, "TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc048)");
            ThreadUtil.i(names, 0xc049, "TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc049)");
            ThreadUtil.i(names, 0xc04a, "TLS_ECDH_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc04a)");
            ThreadUtil.i(names, 0xc04b, "TLS_ECDH_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc04b)");
            ThreadUtil.i(names, 0xc04c, "TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04c)");
            ThreadUtil.i(names, 0xc04d, "TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04d)");
            ThreadUtil.i(names, 0xc04e, "TLS_ECDH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04e)");
            ThreadUtil.i(names, 0xc04f, "TLS_ECDH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04f)");
            ThreadUtil.i(names, 0xc050, "TLS_RSA_WITH_ARIA_128_GCM_SHA256 (0xc050)");
            ThreadUtil.i(names, 0xc051, "TLS_RSA_WITH_ARIA_256_GCM_SHA384 (0xc051)");
            ThreadUtil.i(names, 0xc052, "TLS_DHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc052)");
            ThreadUtil.i(names, 0xc053, "TLS_DHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc053)");
            ThreadUtil.i(names, 0xc054, "TLS_DH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc054)");
            ThreadUtil.i(names, 0xc055, "TLS_DH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc055)");
            ThreadUtil.i(names, 0xc056, "TLS_DHE_DSS_WITH_ARIA_128_GCM_SHA256 (0xc056)");
            ThreadUtil.i(names, 0xc057, "TLS_DHE_DSS_WITH_ARIA_256_GCM_SHA384 (0xc057)");
            ThreadUtil.i(names, 0xc058, "TLS_DH_DSS_WITH_ARIA_128_GCM_SHA256 (0xc058)");
            ThreadUtil.i(names, 0xc059, "TLS_DH_DSS_WITH_ARIA_256_GCM_SHA384 (0xc059)");
            ThreadUtil.i(names, 0xc05a, "TLS_DH_anon_WITH_ARIA_128_GCM_SHA256 (0xc05a)");
            ThreadUtil.i(names, 0xc05b, "TLS_DH_anon_WITH_ARIA_256_GCM_SHA384 (0xc05b)");
            ThreadUtil.i(names, 0xc05c, "TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05c)");
            ThreadUtil.i(names, 0xc05d, "TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05d)");
            ThreadUtil.i(names, 0xc05e, "TLS_ECDH_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05e)");
            ThreadUtil.i(names, 0xc05f, "TLS_ECDH_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05f)");
            ThreadUtil.i(names, 0xc060, "TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc060)");
            ThreadUtil.i(names, 0xc061, "TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc061)");
            ThreadUtil.i(names, 0xc062, "TLS_ECDH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc062)");
            ThreadUtil.i(names, 0xc063, "TLS_ECDH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc063)");
            ThreadUtil.i(names, 0xc064, "TLS_PSK_WITH_ARIA_128_CBC_SHA256 (0xc064)");
            ThreadUtil.i(names, 0xc065, "TLS_PSK_WITH_ARIA_256_CBC_SHA384 (0xc065)");
            ThreadUtil.i(names, 0xc066, "TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc066)");
            ThreadUtil.i(names, 0xc067, "TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc067)");
            ThreadUtil.i(names, 0xc068, "TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256 (0xc068)");
            ThreadUtil.i(names, 0xc069, "TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384 (0xc069)");
            ThreadUtil.i(names, 0xc06a, "TLS_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06a)");
            ThreadUtil.i(names, 0xc06b, "TLS_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06b)");
            ThreadUtil.i(names, 0xc06c, "TLS_DHE_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06c)");
            ThreadUtil.i(names, 0xc06d, "TLS_DHE_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06d)");
            ThreadUtil.i(names, 0xc06e, "TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06e)");
            ThreadUtil.i(names, 0xc06f, "TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06f)");
            ThreadUtil.i(names, 0xc070, "TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc070)");
            ThreadUtil.i(names, 0xc071, "TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc071)");
            ThreadUtil.i(names, 0xc072, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc072)");
            ThreadUtil.i(names, 0xc073, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc073)");
            ThreadUtil.i(names, 0xc074, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc074)");
            ThreadUtil.i(names, 0xc075, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc075)");
            ThreadUtil.i(names, 0xc076, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc076)");
            ThreadUtil.i(names, 0xc077, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc077)");
            ThreadUtil.i(names, 0xc078, "TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc078)");
            ThreadUtil.i(names, 0xc079, "TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc079)");
            ThreadUtil.i(names, 0xc07a, "TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07a)");
            ThreadUtil.i(names, 0xc07b, "TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07b)");
            ThreadUtil.i(names, 0xc07c, "TLS_DHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07c)");
            ThreadUtil.i(names, 0xc07d, "TLS_DHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07d)");
            ThreadUtil.i(names, 0xc07e, "TLS_DH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07e)");
            ThreadUtil.i(names, 0xc07f, "TLS_DH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07f)");
            ThreadUtil.i(names, 0xc080, "TLS_DHE_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc080)");
            ThreadUtil.i(names, 0xc081, "TLS_DHE_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc081)");
            ThreadUtil.i(names, 0xc082, "TLS_DH_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc082)");
            ThreadUtil.i(names, 0xc083, "TLS_DH_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc083)");
            ThreadUtil.i(names, 0xc084, "TLS_DH_anon_WITH_CAMELLIA_128_GCM_SHA256 (0xc084)");
            ThreadUtil.i(names, 0xc085, "TLS_DH_anon_WITH_CAMELLIA_256_GCM_SHA384 (0xc085)");
            ThreadUtil.i(names, 0xc086, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc086)");
            ThreadUtil.i(names, 0xc087, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc087)");
            ThreadUtil.i(names, 0xc088, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc088)");
            ThreadUtil.i(names, 0xc089, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc089)");
            ThreadUtil.i(names, 0xc08a, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08a)");
            ThreadUtil.i(names, 0xc08b, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08b)");
            ThreadUtil.i(names, 0xc08c, "TLS_ECDH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08c)");
            ThreadUtil.i(names, 0xc08d, "TLS_ECDH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08d)");
            ThreadUtil.i(names, 0xc08e, "TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc08e)");
            ThreadUtil.i(names, 0xc08f, "TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc08f)");
            ThreadUtil.i(names, 0xc090, "TLS_DHE_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc090)");
            ThreadUtil.i(names, 0xc091, "TLS_DHE_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc091)");
            ThreadUtil.i(names, 0xc092, "TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc092)");
            ThreadUtil.i(names, 0xc093, "TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc093)");
            ThreadUtil.i(names, 0xc094, "TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc094)");
            ThreadUtil.i(names, 0xc095, "TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc095)");
            ThreadUtil.i(names, 0xc096, "TLS_DHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc096)");
            ThreadUtil.i(names, 0xc097, "TLS_DHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc097)");
            ThreadUtil.i(names, 0xc098, "TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc098)");
            ThreadUtil.i(names, 0xc099, "TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc099)");
            ThreadUtil.i(names, 0xc09a, "TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc09a)");
            ThreadUtil.i(names, 0xc09b, "TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc09b)");
            ThreadUtil.i(names, 0xc09c, "TLS_RSA_WITH_AES_128_CCM (0xc09c)");
            ThreadUtil.i(names, 0xc09d, "TLS_RSA_WITH_AES_256_CCM (0xc09d)");
            ThreadUtil.i(names, 0xc09e, "TLS_DHE_RSA_WITH_AES_128_CCM (0xc09e)");
            ThreadUtil.i(names, 0xc09f, "TLS_DHE_RSA_WITH_AES_256_CCM (0xc09f)");
            ThreadUtil.i(names, 0xc0a0, "TLS_RSA_WITH_AES_128_CCM_8 (0xc0a0)");
            ThreadUtil.i(names, 0xc0a1, "TLS_RSA_WITH_AES_256_CCM_8 (0xc0a1)");
            ThreadUtil.i(names, 0xc0a2, "TLS_DHE_RSA_WITH_AES_128_CCM_8 (0xc0a2)");
            ThreadUtil.i(names, 0xc0a3, "TLS_DHE_RSA_WITH_AES_256_CCM_8 (0xc0a3)");
            ThreadUtil.i(names, 0xc0a4, "TLS_PSK_WITH_AES_128_CCM (0xc0a4)");
            ThreadUtil.i(names, 0xc0a5, "TLS_PSK_WITH_AES_256_CCM (0xc0a5)");
            ThreadUtil.i(names, 0xc0a6, "TLS_DHE_PSK_WITH_AES_128_CCM (0xc0a6)");
            ThreadUtil.i(names, 0xc0a7, "TLS_DHE_PSK_WITH_AES_256_CCM (0xc0a7)");
            ThreadUtil.i(names, 0xc0a8, "TLS_PSK_WITH_AES_128_CCM_8 (0xc0a8)");
            ThreadUtil.i(names, 0xc0a9, "TLS_PSK_WITH_AES_256_CCM_8 (0xc0a9)");
            ThreadUtil.i(names, 0xc0aa, "TLS_PSK_DHE_WITH_AES_128_CCM_8 (0xc0aa)");
            ThreadUtil.i(names, 0xc0ab, "TLS_PSK_DHE_WITH_AES_256_CCM_8 (0xc0ab)");
            ThreadUtil.i(names, 0xc0ac, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM (0xc0ac)");
            ThreadUtil.i(names, 0xc0ad, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM (0xc0ad)");
            ThreadUtil.i(names, 0xc0ae, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8 (0xc0ae)");
            ThreadUtil.i(names, 0xc0af, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8 (0xc0af)");
            ThreadUtil.i(names, 0xcc13, "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc13)");
            ThreadUtil.i(names, 0xcc14, "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc14)");
            ThreadUtil.i(names, 0xcc15, "TLS_DHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc15)");
            ThreadUtil.i(names, 0xfefe, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xfefe)");
            ThreadUtil.i(names, 0xfeff, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xfeff)");
            ThreadUtil.i(names, 0xffe0, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xffe0)");
            ThreadUtil.i(names, 0xffe1, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xffe1)");
            ThreadUtil.i(names, 0x010080, "SSL2_RC4_128_WITH_MD5 (0x010080)");
            ThreadUtil.i(names, 0x020080, "SSL2_RC4_128_EXPORT40_WITH_MD5 (0x020080)");
            ThreadUtil.i(names, 0x030080, "SSL2_RC2_128_CBC_WITH_MD5 (0x030080)");
            ThreadUtil.i(names, 0x040080, "SSL2_RC2_128_CBC_EXPORT40_WITH_MD5 (0x040080)");
            ThreadUtil.i(names, 0x050080, "SSL2_IDEA_128_CBC_WITH_MD5 (0x050080)");
            ThreadUtil.i(names, 0x060040, "SSL2_DES_64_CBC_WITH_MD5 (0x060040)");
            ThreadUtil.i(names, 0x0700c0, "SSL2_DES_192_EDE3_CBC_WITH_MD5 (0x0700c0)");
            ThreadUtil.i(names, 0x1301, "TLS_AES_128_GCM_SHA256 (0x1301)");
            ThreadUtil.i(names, 0x1302, "TLS_AES_256_GCM_SHA384 (0x1302)");
            ThreadUtil.i(names, 0x1303, "TLS_CHACHA20_POLY1305_SHA256 (0x1303)");
            ThreadUtil.i(names, 0x1304, "TLS_AES_256_GCM_SHA384 (0x1304)");
            ThreadUtil.i(names, 0x1305, "TLS_AES_128_GCM_SHA256 (0x1305)");
            return names;
        }

		// static initializer
		static CipherSuite()
        {
            // TLS 1.3
            Aes128GcmSha256 = new CipherSuite("TLS_AES_128_GCM_SHA256", 0x1301, 0, 3, "AES-GCM", 128, 1, 0, 0x0304);
            Aes256GcmSha384 = new CipherSuite("TLS_AES_256_GCM_SHA384", 0x1302, 0, 4, "AES-GCM", 256, 2, 0, 0x0304);
            Chacha20Poly1305Sha256 = new CipherSuite("TLS_CHACHA20_POLY1305_SHA256", 0x1303, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 0x0304);

            DheRsaAes256CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12, 0x0303); // DHE-RSA-AES256-SHA256
            DheDssAes256CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12, 0x0303); // DHE-DSS-AES256-SHA256
            DheRsaAes256CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12); // DHE-RSA-AES256-SHA
            DheDssAes256CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12); // DHE-DSS-AES256-SHA
            DheRsaAes128CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12, 0x0303); // DHE-RSA-AES128-SHA256
            DheDssAes128CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12, 0x0303); // DHE-DSS-AES128-SHA256
            DheRsaAes128CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12); // DHE-RSA-AES128-SHA
            DheDssAes128CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12); // DHE-DSS-AES128-SHA
            DheRsa3DesEdeCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12); // EDH-RSA-DES-CBC3-SHA
            DheDss3DesEdeCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12); // EDH-DSS-DES-CBC3-SHA
            DheRsaDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12); // EDH-RSA-DES-CBC-SHA
            DheDssDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12); // EDH-DSS-DES-CBC-SHA
            DheDssExportDes40CbcSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);
            DheRsaExportDes40CbcSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
            RsaAes256CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12, 0x0303); // AES256-SHA256
            DhAnonAes256CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12, 0x0303); // ADH-AES256-SHA256
            RsaAes256CbcSha = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12); // AES256-SHA
            DhAnonAes256CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12); // ADH-AES256-SHA
            RsaAes128CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12, 0x0303); // AES128-SHA256
            DhAnonAes128CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12, 0x0303); // ADH-AES128-SHA256
            RsaAes128CbcSha = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1, 12); // AES128-SHA
            DhAnonAes128CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12); // ADH-AES128-SHA
            Rsa3DesEdeCbcSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12); // DES-CBC3-SHA
            DhAnon3DesEdeCbcSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12); // ADH-DES-CBC3-SHA
            RsaDesCbcSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12); // DES-CBC-SHA
            DhAnonDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12); // ADH-DES-CBC-SHA
            RsaExportDes40CbcSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12); // EXP-DES-CBC-SHA
            DhAnonExportDes40CbcSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12); // EXP-ADH-DES-CBC-SHA
            RsaRc4128Md5 = new CipherSuite("TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12); // RC4-MD5
            RsaRc4128Sha = new CipherSuite("TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12); // RC4-SHA
            DhAnonRc4128Md5 = new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12); // ADH-RC4-MD5
            RsaAes128GcmSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_GCM_SHA256", 0x9C, 1, 3, "AES-GCM", 128, 1, 12, 0x0303);
            RsaAes256GcmSha384 = new CipherSuite("TLS_RSA_WITH_AES_256_GCM_SHA384", 0x9D, 1, 4, "AES-GCM", 256, 2, 12, 0x0303);
            DheRsaAes128GcmSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 0x9E, 7, 3, "AES-GCM", 128, 1, 12, 0x0303);
            DheRsaAes256GcmSha384 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 0x9F, 7, 4, "AES-GCM", 256, 2, 12, 0x0303);
            DhRsaAes128GcmSha256 = new CipherSuite("TLS_DH_RSA_WITH_AES_128_GCM_SHA256", 0xA0, 4, 3, "AES-GCM", 128, 1, 12, 0x0303);
            DhRsaAes256GcmSha384 = new CipherSuite("TLS_DH_RSA_WITH_AES_256_GCM_SHA384", 0xA1, 4, 4, "AES-GCM", 256, 2, 12, 0x0303);
            DheDssAes128GcmSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_GCM_SHA256", 0xA2, 5, 3, "AES-GCM", 128, 1, 12, 0x0303);
            DheDssAes256GcmSha384 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_GCM_SHA384", 0xA3, 5, 4, "AES-GCM", 256, 2, 12, 0x0303);
            DhDssAes128GcmSha256 = new CipherSuite("TLS_DH_DSS_WITH_AES_128_GCM_SHA256", 0xA4, 3, 3, "AES-GCM", 128, 1, 12, 0x0303);
            DhDssAes256GcmSha384 = new CipherSuite("TLS_DH_DSS_WITH_AES_256_GCM_SHA384", 0xA5, 3, 4, "AES-GCM", 256, 2, 12, 0x0303);
            DhAnonAes128GcmSha256 = new CipherSuite("TLS_DH_anon_WITH_AES_128_GCM_SHA256", 0xA6, 9, 3, "AES-GCM", 128, 1, 12, 0x0303);
            DhAnonAes256GcmSha384 = new CipherSuite("TLS_DH_anon_WITH_AES_256_GCM_SHA384", 0xA7, 9, 4, "AES-GCM", 256, 2, 12, 0x0303);
            EcdhEcdsa3DesEdeCbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA", 0xC003, 13, 2, "3DES", 192, 1, 12, 0x0301);
            EcdhEcdsaAes128CbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", 0xC004, 13, 2, "AES", 128, 1, 12, 0x0301);
            EcdhEcdsaAes256CbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", 0xC005, 13, 2, "AES", 256, 1, 12, 0x0301);
            EcdheEcdsa3DesEdeCbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", 0xC008, 11, 2, "3DES", 192, 1, 12, 0x0301);
            EcdheEcdsaAes128CbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 0xC009, 11, 2, "AES", 128, 1, 12, 0x0301);
            EcdheEcdsaAes256CbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 0xC00A, 11, 2, "AES", 256, 1, 12, 0x0301);
            EcdhRsa3DesEdeCbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA", 0xC00D, 14, 2, "3DES", 192, 1, 12, 0x0301);
            EcdhRsaAes128CbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", 0xC00E, 14, 2, "AES", 128, 1, 12, 0x0301);
            EcdhRsaAes256CbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", 0xC00F, 14, 2, "AES", 256, 1, 12, 0x0301);
            EcdheRsa3DesEdeCbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 0xC012, 12, 2, "3DES", 192, 1, 12, 0x0301);
            EcdheRsaAes128CbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 0xC013, 12, 2, "AES", 128, 1, 12, 0x0301);
            EcdheRsaAes256CbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 0xC014, 12, 2, "AES", 256, 1, 12, 0x0301);
            EcdhAnon3DesEdeCbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_3DES_EDE_CBC_SHA", 0xC017, 15, 2, "3DES", 192, 1, 12, 0x0301);
            EcdhAnonAes128CbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_AES_128_CBC_SHA", 0xC018, 15, 2, "AES", 128, 1, 12, 0x0301);
            EcdhAnonAes256CbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_AES_256_CBC_SHA", 0xC019, 15, 2, "AES", 256, 1, 12, 0x0301);
            EcdheEcdsaAes128CbcSha256 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 0xC023, 11, 3, "AES", 128, 1, 12, 0x0303);
            EcdheEcdsaAes256CbcSha384 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 0xC024, 11, 4, "AES", 256, 2, 12, 0x0303);
            EcdhEcdsaAes128CbcSha256 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256", 0xC025, 13, 3, "AES", 128, 1, 12, 0x0303);
            EcdhEcdsaAes256CbcSha384 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384", 0xC026, 13, 4, "AES", 256, 2, 12, 0x0303);
            EcdheRsaAes128CbcSha256 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 0xC027, 12, 3, "AES", 128, 1, 12, 0x0303);
            EcdheRsaAes256CbcSha384 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 0xC028, 12, 4, "AES", 256, 2, 12, 0x0303);
            EcdhRsaAes128CbcSha256 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256", 0xC029, 14, 3, "AES", 128, 1, 12, 0x0303);
            EcdhRsaAes256CbcSha384 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384", 0xC02A, 14, 4, "AES", 256, 2, 12, 0x0303);
            EcdheEcdsaAes128GcmSha256 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 0xc02b, 11, 3, "AES-GCM", 128, 1, 12, 0x0303);
            EcdheEcdsaAes256GcmSha384 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 0xc02c, 11, 4, "AES-GCM", 256, 2, 12, 0x0303);
            EcdhEcdsaAes128GcmSha256 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256", 0xc02d, 13, 3, "AES-GCM", 128, 1, 12, 0x0303);
            EcdhEcdsaAes256GcmSha384 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384", 0xc02e, 13, 4, "AES-GCM", 256, 2, 12, 0x0303);
            EcdheRsaAes128GcmSha256 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 0xc02f, 12, 3, "AES-GCM", 128, 1, 12, 0x0303);
            EcdheRsaAes256GcmSha384 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 0xc030, 12, 4, "AES-GCM", 256, 2, 12, 0x0303);
            EcdhRsaAes128GcmSha256 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256", 0xc031, 14, 3, "AES-GCM", 128, 1, 12, 0x0303);
            EcdhRsaAes256GcmSha384 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384", 0xc032, 14, 4, "AES-GCM", 256, 2, 12, 0x0303);

            // cipher suites in order of preference
            CipherSuite[] preferred = new CipherSuite[] {
                Aes256GcmSha384, Chacha20Poly1305Sha256, Aes128GcmSha256,
                EcdheEcdsaAes256GcmSha384, EcdheEcdsaAes128GcmSha256, EcdheRsaAes128GcmSha256, EcdheRsaAes256GcmSha384,
                EcdhEcdsaAes256GcmSha384, RsaAes256GcmSha384, RsaAes128GcmSha256, EcdhEcdsaAes128GcmSha256,
                DheDssAes256GcmSha384, DheRsaAes256GcmSha384, EcdhRsaAes256GcmSha384, EcdhRsaAes128GcmSha256,
                DheRsaAes128GcmSha256, DheDssAes128GcmSha256, DhRsaAes128GcmSha256, DhRsaAes256GcmSha384,
                DhDssAes128GcmSha256, DhDssAes256GcmSha384,
                EcdheEcdsaAes256CbcSha384, EcdheEcdsaAes128CbcSha256, EcdhEcdsaAes256CbcSha384,
                DheDssAes256CbcSha256, RsaAes256CbcSha256, EcdheRsaAes256CbcSha384, EcdhRsaAes256CbcSha384,
                DheRsaAes256CbcSha256, DheRsaAes128CbcSha256, EcdheRsaAes128CbcSha256, RsaAes128CbcSha256,
                EcdhEcdsaAes128CbcSha256, EcdhRsaAes128CbcSha256, DheDssAes128CbcSha256,
                RsaAes256CbcSha, EcdheEcdsaAes256CbcSha, EcdheRsaAes256CbcSha, EcdhEcdsaAes256CbcSha,
                DheRsaAes256CbcSha, EcdhRsaAes256CbcSha, DheDssAes256CbcSha,
                RsaAes128CbcSha, EcdheRsaAes128CbcSha, EcdheEcdsaAes128CbcSha, EcdhEcdsaAes128CbcSha,
                EcdhRsaAes128CbcSha, DheRsaAes128CbcSha, DheDssAes128CbcSha,
                EcdheEcdsa3DesEdeCbcSha, EcdheRsa3DesEdeCbcSha, EcdhEcdsa3DesEdeCbcSha, EcdhRsa3DesEdeCbcSha,
                DheRsa3DesEdeCbcSha, DheDss3DesEdeCbcSha, Rsa3DesEdeCbcSha,
                RsaDesCbcSha, DheRsaDesCbcSha, DheDssDesCbcSha,
                RsaRc4128Md5, RsaRc4128Sha,
                DheDssExportDes40CbcSha, DheRsaExportDes40CbcSha, RsaExportDes40CbcSha,
                DhAnonAes256GcmSha384, DhAnonAes128GcmSha256, DhAnonAes256CbcSha256, EcdhAnonAes256CbcSha,
                DhAnonAes256CbcSha, DhAnonAes128CbcSha256, EcdhAnonAes128CbcSha, DhAnonAes128CbcSha,
                EcdhAnon3DesEdeCbcSha, DhAnon3DesEdeCbcSha, DhAnonDesCbcSha, DhAnonExportDes40CbcSha, DhAnonRc4128Md5
            };

			// build hash tables out of preferences
			defaultSuites.Clear();
	        suitesByNumber.Clear();
	        for (int i = 0; i < preferred.Length; ++i) {
	            ThreadUtil.i(suitesByNumber, preferred[i].GetNumber(), preferred[i]);
	            
	            if ((preferred[i].GetNumber() & 0x00FF0000) == 0 && !preferred[i].IsAnonymous()) {
					defaultSuites.Add(preferred[i]);
				}
	        }
        }

		/*
		BEGIN PRIVATE
		*/

		// aka cipher suite name
		private string name;

		// cipher suite number
		private int number;

		// key exchange type, see GetKeyExchangeName()
		private int keyExchange;

		// hash type: 1 (MD5), 2 (SHA1), 3 (SHA256), 4 (SHA384), 5 (SHA512)
		private int hashType;

		// PRF hash used from TLS 1.2 on
		private int prfHash;

		// length of the finished message verify data
		private int verifyDataLength;

		// name of cipher algorithm, e.g. AES
		private string cipherName;

		// key size in bytes, e.g. AES 128 key size = 16 bytes
		private int keyLength;

		// keyed hash used for the MAC
		private System.Security.Cryptography.KeyedHashAlgorithm mac;
		
		// MAC key
		private byte[] macKey;

        private SymmetricAlgorithm cipher;

        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;

        // locally stored key
        private byte[] localKey;
        // minimum protocol version this cipher suite is applicable to.
        private int minVersion;
        /*
		END PRIVATE
		*/
		
		// ctor
		public CipherSuite(string name, int number, int keyExchange, int hashType,
		     string cipherName, int keyBits, int prfHash, int verifyDataLength)
        : this (name, number, keyExchange, hashType, cipherName, keyBits, prfHash, verifyDataLength, 0x0300)
        {
        }
        // version is a protocol version, for example, {TLS 1.2 = 0x0303, TLS 1.0 = 0x0301}
        public CipherSuite(string name, int number, int keyExchange, int hashType,
             string cipherName, int keyBits, int prfHash, int verifyDataLength, int version)
        {
            this.name = name;
            this.number = number;
            this.keyExchange = keyExchange;
            this.hashType = hashType;
            this.prfHash = prfHash;
            this.verifyDataLength = verifyDataLength;
            this.cipherName = cipherName;
            // We pass in info in *bits*, but we store and use this crypto parameter in *bytes*.
            keyLength = keyBits / 8;
            minVersion = version;
        }

        // creates the cipher and the MAC of this cipher suite
        public void Initialize(bool bIsServer) {
            cipher = CreateCipher(cipherName, bIsServer);
            if (cipher == null) {
                throw new CryptographicException("Cipher Algorithm '" + cipherName + "' not supported");
            }

            // We will be handling padding ourselves.
            if (!IsAead()) {
                CipherFactory.SetMode(cipher, CipherMode.CBC);
                CipherFactory.SetPadding(cipher, PaddingMode.None);
            } else {
	            if (cipher is CngAesGcm) {
		            (cipher as CngAesGcm).SetRawMode(true);
	            }
            }

            mac = CreateMac();
        }

        // returns name of cipher algorithm, e.g. RC4.
        public string GetCipherName() {
            return cipherName;
        }

        // returns the cipher.
        public SymmetricAlgorithm GetCipher() {
            return cipher;
        }

        // returns Mac size in bytes
        public int GetMacSize() {
            return CipherFactory.GetHashSize(mac) / 8;
        }
        // returns cipher algo block size in bits
        public int GetBlockSize() {
            return cipher.BlockSize;
        }
        // returns key length in bytes
        public int GetKeyLength() {
            return this.keyLength;
        }

		// export suites use a fixed key material length, others the key length
		public int GetKeyMaterialLength() {
			if (IsExport()) {
				return cipherName.Equals("DES") ? 8 : 16;
			}
			return GetKeyLength();
		}

		// IV / nonce length in bytes
		public int GetIvLength() {
			if (number == 0x1301 || number == 0x1302 || number == 0x1303) {
				return 12;
			}
		    return GetBlockSize() / 8;
		}

		// returns key exchange type
		public int GetKeyExchange() {
            return keyExchange;
        }

        // see comment in keyExchange field.
        public string GetKeyExchangeName() {
            switch (GetKeyExchange()) {
	            case 1:
	            case 2:
	            return "RSA";
	            case 3:
	            case 4:
				return "DH";
				case 13:
	            case 14:
				return "ECDH";
	            case 5:
	            case 6:
	            case 7:
	            case 8:
				return "DH Ephemeral";
				case 11:
				return "ECDH Ephemeral ECDSA";
				case 12:
				return "ECDH Ephemeral RSA";
	            case 9:
	            case 10:
				return "DH Anonymous";
				case 15:
				return "ECDH Anonymous";
	            default:
				return null;
			}
        }

        // sets the cipher key and, if given, the IV
        public void SetKey(byte[] key, byte[] iv) {
            if (iv != null && iv.Length != 0) {
                CipherFactory.SetIV(cipher, iv);
            }
            CipherFactory.SetKey(cipher, key);
        }

        // returns IV
        public byte[] GetIv() {
            return CipherFactory.GetIV(cipher);
        }

        // stores a new MAC key
        public void SetMacKey(byte[] key) {
            CipherFactory.SetHmacKey(mac, key);
            macKey = key;
        }

        // stores a new key
        public void SetLocalKey(byte[] key) {
            localKey = key;
        }

       // returns local key
        public byte[] GetLocalKey() {
            return localKey;
        }

        // returns authentication tag length
        public int GetTagLength() {
            return IsAead() ? 16 : 0;
        }

        // returns key to mac
        public byte[] GetMacKey() {
            return macKey;
        }

        // returns whether or not this cipher suite uses RC4 cipher
        public bool IsRc4() {
            return GetCipherName().Equals("RC4");
        }

        // returns whether or not this cipher suite uses an AEAD cipher
        public bool IsAead() {
            return (object) cipher is AeadAlgorithmBase;
        }

        // return cipher encryptor
        public ICryptoTransform GetEncryptor() {
            if (encryptor == null) {
                encryptor = cipher.CreateEncryptor();
            }
            return encryptor;
        }
        // return cipher decryptor
        public ICryptoTransform GetDecryptor() {
            if (decryptor == null) {
                decryptor = cipher.CreateDecryptor();
            }
            return decryptor;
        }

        public byte[] GetPad1() {
            if (hashType == 1) {
                return CipherSuite.Md5Pad1;
            } else {
                return CipherSuite.ShaPad1;
            }
        }

        public byte[] GetPad2() {
            if (hashType == 1) {
                return CipherSuite.Md5Pad2;
            } else {
                return CipherSuite.ShaPad2;
            }
        }

		// e.g. "SHA256"
        public string GetHashName() {
            switch (hashType) {
            case 1:
                return "MD5";
            case 2:
                return "SHA1";
            case 3:
                return "SHA256";
            case 4:
                return "SHA384";
            case 5:
                return "SHA512";
	            default:
				return null;
			}
        }

		// minimum protocol version
        public int GetMinVersion() {
            return minVersion;
        }

		// returns digest type
		public int GetHashType() {
            return hashType;
        }
		
		// returns HMAC name of the digest type, e.g HMACMD5
		public static string GetHmacName(int hashType) {
            switch (hashType) {
	            case 1:
				return "HMACMD5";
	            case 2:
				return "HMACSHA1";
	            case 3:
				return "HMACSHA256";
	            case 4:
				return "HMACSHA384";
            default:
                return "";
	        }
        }

        // returns MAC of incoming data
        public byte[] ComputeMac(byte[] data) {
            return mac.ComputeHash(data);
        }

        // passes AEAD parameters to the decryptor (when a tag is given) or the encryptor
        public void ProcessAeadBlocks(byte[] first, byte[] second, byte[] tag) {
            if (!IsAead()) {
                return;
            }
            int bits = 128;
            if (tag != null && tag.Length != 0) {
                DecryptTransformBase transform = (DecryptTransformBase) GetDecryptor();
                transform.ProcessBlocks(first, second, tag, bits);
            } else {
                EncryptTransformBase transform = (EncryptTransformBase) GetEncryptor();
                transform.ProcessBlocks(first, second, bits);
            }
        }

        // encrypts the data; AEAD ciphers append their output
        public byte[] Encrypt(byte[] data) {
            ICryptoTransform transform = GetEncryptor();
            byte[] result = data;
            if (IsAead()) {
                byte[] encrypted = transform.TransformFinalBlock(data, 0, data.Length);
                result = ProtocolConstants.Concat(encrypted, ((IFinalTransform) transform).ReadOutput());
            }
            else {
				transform.TransformBlock(data, 0, data.Length, result, 0);
            }
			return result;
		}

        // decrypts the data
        public byte[] Decrypt(byte[] data) {
            ICryptoTransform transform = GetDecryptor();
            byte[] result = data;
            if (IsAead()) {
                result = transform.TransformFinalBlock(data, 0, data.Length);
            } else {
				transform.TransformBlock(data, 0, data.Length, result, 0);
			}
			return result;
		}

        // Returns human-readable string of this cipher suite name.
        public string GetName() {
            return name;
        }

        // returns cipher suite number
        public int GetNumber() {
            return number;
        }

        // Determines if this cipher suite uses anonymous key exchange.
        public bool IsAnonymous() {
            return keyExchange == 9 || keyExchange == 10 || keyExchange == 15;
        }

        // RSA key
        public bool IsRsaSigned() {
            return (keyExchange == 1 || keyExchange == 2 || keyExchange == 4 || keyExchange == 7 || keyExchange == 8 ||
                    keyExchange == 12);
        }

        // DSA key
        public bool IsDssSigned() {
            return keyExchange == 3 || keyExchange == 5 || keyExchange == 6;
        }

        // export key exchange
        public bool IsExport() {
            return keyExchange == 2 || keyExchange == 8 || keyExchange == 6 || keyExchange == 10;
        }

        // elliptic curve key exchange
        public bool IsEcdh() {
            return IsEphemeralEcdh() || IsStaticEcdh();
        }

        public bool IsStaticEcdh() {
            return keyExchange == 13 || keyExchange == 14 || keyExchange == 15;
        }

        public bool IsEphemeralEcdh() {
            return keyExchange == 11 || keyExchange == 12;
        }

        // checks whether the given text contains this cipher suite name.
        public bool Matches(string text) {
            return text.IndexOf(name.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal) >= 0;
        }

        // returns the PRF hash for TLS 1.2, TLS 1.3 and DTLS 1.2, otherwise 0
        public int GetPrfHash(int version) {
            if (
                version == 0x0303 ||
                TlsContext.IsTls13Version((short)(version & 0xFFFF)) ||
                (version & 0xFFFF) == 0xFEFD
            ) {
	            return this.prfHash;
            }
            return 0;
        }

        // returns length of the finished message verify data
        public int GetVerifyDataLength() {
            return verifyDataLength;
        }

        // static methods of the CipherSuite class.

        /**
		* Returns the number of the given cipher suite name, or -1 if it is not supported.
		*
		* @param restricted must the name be in the restricted list?
		*/
        public static int FindNumber(string name, bool restricted) {
            if (restricted && !allowedNames.Contains(name.ToUpper(CultureInfo.InvariantCulture))) {
	            return -1;
	        } else {
		        for (int i = 0; i < defaultSuites.Count; i++) {
		            if (StringUtil.Xd(((CipherSuite) defaultSuites[i]).name, name)) {
			            return ((CipherSuite) defaultSuites[i]).number;
			        }
			    }
		    }

			return -1;
        }

        /**
		* Returns an array of supported cipher suite numbers matching the given names.
		*
		* @param names a list of cipher suite names separated by semi-colons, or a filter including *
		* @param maxVersion the highest protocol version the cipher suites may require
		* @param includeExport do you want to include export cipher suites?
		* @param mode 0x3000 keeps only TLS 1.3 cipher suites
		* @param restricted keep only the cipher suites in the restricted list
		* @return the cipher suite numbers
		*/
		public static int[] Filter(string names, int maxVersion, bool includeExport, int mode, bool restricted) {
			ObjectList candidates = new ObjectList();

	        int[] result;

			for (int i = 0; i < defaultSuites.Count; i++)
				candidates.Add(defaultSuites[i]);

			// no wildcards? must be a semi-colon delimited list of explicit cipher suite names
			if (names.IndexOf("*", StringComparison.Ordinal) == -1) {
				string[] parts = StringUtil.SplitAt(names, ";", true);
	            candidates = new ObjectList();

				for (int i = 0; i < parts.Length; i++) {
					CipherSuite suite = FindByName(parts[i]);
					if (suite != null) {
						candidates.Add(suite);
					}
				}
			}

			if (!includeExport) {
	            ObjectList all = candidates;
	            candidates = new ObjectList();

				for (int i = 0; i < all.Count; i++) {
					CipherSuite suite = (CipherSuite) all[i];
					if (!suite.IsExport()) candidates.Add(suite);
				}
			}

			for (int i = candidates.Count - 1; i >= 0; i--) {
				CipherSuite suite = (CipherSuite) candidates[i];
				// ignore cipher suites that aren't supported during the negotiated protocol version
				if (suite.minVersion > maxVersion) {
					candidates.RemoveAt(i);
				}
	            else if (mode == 0x3000) {
					if (suite.minVersion < 0x0304) {
						candidates.RemoveAt(i);
					}
				}
			}

			if (restricted) {
				for (int i = candidates.Count - 1; i >= 0; i--) {
					CipherSuite suite = (CipherSuite) candidates[i];
					if (!allowedNames.Contains(suite.name)) {
						candidates.RemoveAt(i);
					}
				}
			}

			result = new int[candidates.Count];
			for (int i = 0; i < result.Length; i++) {
				result[i] = ((CipherSuite) candidates[i]).number;
	        }

	        return result;
	    }

        /// <summary>
        /// Returns a new, initialized instance of the cipher suite with the given number.
        /// </summary>
        /// <param name="cipherSuite">The cipher suite number.</param>
        /// <param name="bIsServer">whether the cipher is created for a server.</param>
        /// <returns>The cipher suite, or null if it is unknown.</returns>
        public static CipherSuite Create(int cipherSuite, bool bIsServer) {
            CipherSuite cipher = (CipherSuite)ThreadUtil.m(suitesByNumber, cipherSuite);
            if (cipher != null) {
                return cipher.Instantiate(bIsServer);
            }
            return null;
        }

        /// <summary>
        /// Returns the best cipher from the array of cipher suite numbers.
        /// </summary>
        /// <param name="suites">A list of cipher suite numbers in order of preference.</param>
        /// <param name="myKeyPair">The key of the certificate in use. This can affect the cipher selected.</param>
        /// <param name="extensions">Supported group codes sent by the peer</param>
        /// <param name="cipherNameMatch">Name of the cipher you must match, or *</param>
        /// <param name="bServer">if false, anonymous cipher suites are accepted.</param>
        /// <param name="allowExport">if set to true, export cipher suites are accepted.</param>
        /// <param name="preferTls13">if set to true, TLS 1.3 cipher suites are preferred.</param>
        /// <param name="protocolVersion">The highest protocol version.</param>
        /// <returns></returns>
        public static CipherSuite Select(int[] suites, CertificateHandle2 myKeyPair, ObjectList extensions, string cipherNameMatch, bool bServer, bool allowExport, bool preferTls13, int protocolVersion) {
            bool bMatchAnyCipher = cipherNameMatch.IndexOf("*", StringComparison.Ordinal) >= 0;
	        ObjectList v2 = new ObjectList();
	        int kt = -1;
	        if (myKeyPair != null && myKeyPair.cN() == 3) {
		        kt = IDhKeyExchange.c(((EcPublicParams)CertificateBuilder.GetEcParameters(myKeyPair)).M);
	        } else if (myKeyPair != null && myKeyPair.cN() == 4) {
		        kt = IDhKeyExchange.c(((EcPublicParams)CertificateBuilder.GetEdParameters(myKeyPair)).M);
	        }

	        bool bGotCForExt = false;
	        bool bGotCertSignerKeyOrSignatureType = false;
	        if (extensions != null) {
		        for (int i = 0; i < extensions.Count; ++i) {
			        int code = (int) extensions[i];
			        if (ClientHandshake.IsEcdheGroup(code)) {
				        bGotCForExt = true;
			        }
			        if (code == kt) {
				        bGotCertSignerKeyOrSignatureType = true;
				    }
			    }
	        }
	        for (int i = 0; i < suites.Length; ++i) {
		        CipherSuite cipher = (CipherSuite)ThreadUtil.m(suitesByNumber, suites[i]);
		        if (cipher == null) continue;

				if (!allowExport && cipher.IsExport()) continue;
		        if (!bMatchAnyCipher && !cipher.Matches(cipherNameMatch)) continue;
				if (cipher.IsAnonymous() && !bServer) {
			        v2.Add(cipher);
				} else if (myKeyPair != null && !cipher.IsAnonymous()) {
			        if (preferTls13 && cipher.minVersion == 0x0304) {
				        v2.Add(cipher);
				    } else if (myKeyPair.cN() == 1 && cipher.IsRsaSigned()) { // rsa
				        v2.Add(cipher);
			        } else if (myKeyPair.cN() == 2 && cipher.IsDssSigned()) { // dsa
				        v2.Add(cipher);
			        } else if ((myKeyPair.cN() == 3 || myKeyPair.cN() == 4) && cipher.IsEcdh() && bGotCForExt) {
						if (!cipher.IsStaticEcdh() || bGotCertSignerKeyOrSignatureType)
                            v2.Add(cipher);
				    }
				}
	        }

	        if (v2.Count > 0) {
		        if (preferTls13) {
			        for (int i = 0; i < v2.Count; ++i) {
				        CipherSuite cipher = (CipherSuite) v2[i];
				        if (cipher.minVersion == 0x0304) return cipher;
				    }
		        }
		        for (int i = 0; i < v2.Count; ++i) {
			        CipherSuite cipher = (CipherSuite) v2[i];
			        if (cipher.minVersion <= protocolVersion)
				        return cipher;
		        }
			}
	        return null;
	    }

		// for debugging purposes only
        public override string ToString() {
            return name + " (0x" + StringUtil.ToHexString(number, 2, false) + ")";
        }

        public CipherSuite Instantiate(bool bIsServer) {
            CipherSuite copy = new CipherSuite(name, number, keyExchange, hashType, cipherName, keyLength * 8, this.prfHash, verifyDataLength);
            copy.Initialize(bIsServer);
            return copy;
        }

        // creates the MAC hasher for this cipher suite
        public System.Security.Cryptography.KeyedHashAlgorithm CreateMac() {
            return CreateHmac(hashType);
        }

        private static System.Security.Cryptography.KeyedHashAlgorithm CreateHmac(int hashType) {
            string hmacName = GetHmacName(hashType);
            if (StringUtil.IsNullOrEmpty(hmacName)) {
                return null;
            }
	        return CreateHmacByName(hmacName);
		}

		private static System.Security.Cryptography.KeyedHashAlgorithm CreateHmacByName(string hmacName) {
			try {
				if (Defaults.A()) {
					return CipherFactory.CreateHmac(hmacName, true);
				}
			} catch {
			}
	        return CipherFactory.CreateHmac(hmacName);
		}

		private static System.Security.Cryptography.SymmetricAlgorithm CreateCipher(string cipherName, bool bIsServer) {
			System.Security.Cryptography.SymmetricAlgorithm result = null;
			if (bIsServer) {
				try {
		            result = CipherFactory.CreateCipher(cipherName, 2);
			    } catch (System.Exception) {
			    }
			}
			if (result == null) {
				result = CipherFactory.CreateSymmetric(cipherName);
			}
			return result;
		}

		private static CipherSuite FindByName(string name) {
			for (int i = 0; i < defaultSuites.Count; i++) {
	            CipherSuite suite = (CipherSuite) defaultSuites[i];
	            if (name.Equals(suite.name)) return suite;
			}
	        return null;
	    }

		/*
		BEGIN PUBLIC
		*/
    	
		/**
		Computes the HMAC of the data with the given hash type and key.
	    */
        public static byte[] Hmac(int hashType, byte[] key, byte[] data) {
            System.Security.Cryptography.KeyedHashAlgorithm hmac = CreateHmac(hashType);
            CipherFactory.SetHmacKey(hmac, key);
            return hmac.ComputeHash(data);
        }

		/**
		HKDF expand: produces the given number of bytes from the key and info.
	    */
		public static byte[] HkdfExpand(int hashType, byte[] key, byte[] info, int length) {
			try {
				System.Security.Cryptography.KeyedHashAlgorithm hmac = CreateHmac(hashType);

				int rounds = length;
				if (CipherFactory.GetHashSize(hmac) / 8 > rounds) {
					rounds = CipherFactory.GetHashSize(hmac) / 8;
				}
				if (length <= 0) {
					length = rounds;
				}

				ByteBuffer2 output = new ByteBuffer2();
				byte[] previous = new byte[0];

				for (int counter = 1; counter <= rounds; counter++) {

					hmac = CreateHmac(hashType);
					CipherFactory.SetHmacKey(hmac, key);

					ByteBuffer2 block = new ByteBuffer2(previous);
					block.Append(info);
					block.AppendByte((byte)(counter & 0xFF));
					byte[] digest = hmac.ComputeHash(block.ToArray());

					output.Append(digest);

					if (output.GetLength() >= length) {
						break;
					}

					previous = digest;
				}

				return output.GetRange(0, length);
			} catch (System.Exception ex) {
				throw new MailException(ex);
			}
		}

        /**
        Builds the HKDF label structure out of length, prefixed label and context.
        */
        public static byte[] BuildHkdfLabel(byte[] label, int length, byte[] context, byte[] prefix) {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteUInt16(length);
            buffer.WriteByteValue(prefix.Length + label.Length);
            buffer.WriteBytes(prefix);
            buffer.WriteBytes(label);
            buffer.WriteByteValue(context.Length);
            buffer.WriteBytes(context);
            return buffer.ToArray();
        }

		/**
		HKDF expand with a label.
	    */
		public static byte[] ExpandLabel(int hashType, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix) {
			byte[] hkdfLabel = BuildHkdfLabel(label, length, context, prefix);
            return HkdfExpand(hashType, secret, hkdfLabel, length);
        }

		/**
		HKDF expand with a label to the hash length.
	    */
		public static byte[] DeriveSecret(int hashType, byte[] secret, byte[] label, byte[] context, byte[] prefix) {
			return ExpandLabel(hashType, secret, label, context, CipherFactory.GetHashSize(CreateHmac(hashType)) / 8, prefix);
		}

        // Determines if the given cipher suite code is an elliptic curve cipher suite.
        public static bool IsEcCipherSuite(int number) {
            return (number >= 49153 && number <= 49177) || (number >= 49187 && number <= 49202);
        }

        // Determines if any of the given cipher suites is an elliptic curve cipher suite.
        public static bool ContainsEcCipherSuite(int[] numbers) {
            for (int i = 0; i < numbers.Length; i++) {
                if (IsEcCipherSuite(numbers[i])) return true;
            }
            return false;
        }

		// ---- the names the async TLS engine (ClientHandshake) calls these members by
		public static byte[] ill { get { return Md5Pad1; } }
		public static byte[] ilm { get { return ShaPad1; } }
		public static byte[] w { get { return Md5Pad2; } }
		public static byte[] L { get { return ShaPad2; } }
		public static string B(int number) { return GetDisplayName(number); }
		public static bool Bc(int number) { return IsEcCipherSuite(number); }
		public static bool BE(int[] numbers) { return ContainsEcCipherSuite(numbers); }
		public static byte[] a(int hashType, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix) { return ExpandLabel(hashType, secret, label, context, length, prefix); }
		public static byte[] H(int hashType, byte[] secret, byte[] label, byte[] context, byte[] prefix) { return DeriveSecret(hashType, secret, label, context, prefix); }
		// HKDF extract (RFC 5869): the HMAC of the input key under the salt
		public static byte[] c(int hashType, byte[] salt, byte[] inputKey) { return Hmac(hashType, salt, inputKey); }
		// the hash name of a digest type
		public static string o(int hashType) {
			switch (hashType) {
			case 1: return "MD5";
			case 2: return "SHA1";
			case 3: return "SHA256";
			case 4: return "SHA384";
			case 5: return "SHA512";
			default: return null;
			}
		}
		public int pd() { return GetHashType(); }
		public int pq() { return GetMacSize(); }
		public int pK() { return GetKeyLength(); }
		public int pF() { return GetKeyMaterialLength(); }
		public int pN() { return GetIvLength(); }
		public string ps() { return GetHashName(); }
		public string pb() { return GetCipherName(); }
		public string pz() { return GetName(); }
		public string ph() { return GetKeyExchangeName(); }
		public int pv() { return GetKeyExchange(); }
		public int Kt() { return GetNumber(); }
		public bool KC() { return IsExport(); }
		public int KF() { return GetVerifyDataLength(); }
		public bool pw() { return IsAead(); }
		public bool Kg() { return IsRsaSigned(); }
		public byte[] pY() { return GetMacKey(); }
		public byte[] pR() { return GetPad1(); }
		public byte[] pA() { return GetPad2(); }
		public byte[] G(byte[] data) { return ComputeMac(data); }
		public int pu() { return GetTagLength(); }
		public byte[] pl() { return GetLocalKey(); }
		public bool pX() { return IsRc4(); }
		public byte[] pM() { return cipher.Key; }
		// the AEAD parameters of the next record: its nonce and additional data, and for decryption the tag to check
		public void B(byte[] nonce, byte[] additionalData, byte[] tag) {
			AeadAlgorithmBase aead = cipher as AeadAlgorithmBase;
			if (aead == null) return;
			if (tag != null && tag.Length != 0) {
				decryptor = (ICryptoTransform) aead.CreateDecryptor(aead.Key, nonce, additionalData, tag);
			} else {
				encryptor = (ICryptoTransform) aead.CreateEncryptor(aead.Key, nonce, additionalData);
			}
		}
		public byte[] D(byte[] data) { return Decrypt(data); }
		public static int[] a(string names, int maxVersion, bool includeExport, int mode, bool restricted) { return Filter(names, maxVersion, includeExport, mode, restricted); }
	}
}
