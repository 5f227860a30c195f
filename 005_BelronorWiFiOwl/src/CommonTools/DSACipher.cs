/*
 * Encrypts and decrypts text and byte arrays with DES in CBC mode with PKCS7 padding, using a key,
 * an IV and a DSA key read from a configuration XML element. Encrypt builds a plaintext of one
 * length byte, an optional DSA signature and the UTF-8 data, then encrypts it and Base64-encodes
 * it. Decrypt reverses those steps and records in SignatureFail whether the signature was missing
 * or did not verify. EncryptArray and DecryptArray apply the same key and IV to raw bytes, with no
 * length byte or signature. The public methods rely on the fields that _init fills in the
 * constructors.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace Belronor.WiFiOwl.CommonTools
{
    #region DSA cipher

    /// <summary>
    /// //  Base64(DES-CBC-PKCS7(_IV, Length(Signature)+Signature+Data))
    /// <remarks>
    /// is unsafe to use but ok because of DSA signature 
    /// </remarks>
    /// </summary>
    public partial class DSACipher
    {
        /// <summary>
        /// Parses the configuration text as an XML document and reads the settings from its root
        /// element.
        /// </summary>
        public DSACipher(string configXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configXml);
            _init(doc.DocumentElement);
        }
        public DSACipher( XmlNode el )
        {
            _init(el);
        }
        /// <summary>
        /// With sign false the output still carries a zero length byte, so Decrypt can read it but
        /// then reports SignatureFail as true.
        /// </summary>
        public string Encrypt( string data, bool sign )
        {
            byte[] dataBytes = _textConverter.GetBytes(data);
            byte[] encBytes = _encode(dataBytes, sign);

            return Convert.ToBase64String(encBytes);
        }
        /// <summary>
        /// Input must be Base64 text produced by Encrypt with the same key and IV. Check
        /// SignatureFail afterwards to learn whether the text was signed and whether the signature
        /// verified.
        /// </summary>
        public string Decrypt(string encrypted)
        {
            byte[] encData = Convert.FromBase64String(encrypted);
            byte[] decData = _decode(encData);
            return (_textConverter.GetString(decData));
        }

        /// <summary>
        /// The output is the ciphertext only. A 10-byte input gives 16 bytes, because PKCS7 padding
        /// adds 1 to 8 bytes to reach a multiple of 8.
        /// </summary>
        public byte[] EncryptArray( byte[] data )
        {
            ICryptoTransform cf = _sa.CreateEncryptor(_desKey, _desIv);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, cf, CryptoStreamMode.Write);
            
            cs.Write( data, 0, data.Length );
            cs.FlushFinalBlock();

            return ms.ToArray();
        }
        /// <summary>
        /// The buffer is as long as the ciphertext, which is at least the plaintext length. A
        /// single Read fills it, and the result is trimmed to the count read.
        /// </summary>
        public byte[] DecryptArray( byte[] data )
        {
            ICryptoTransform cf = _sa.CreateDecryptor(_desKey, _desIv);
            MemoryStream ms = new MemoryStream( data );
            CryptoStream cs = new CryptoStream(ms, cf, CryptoStreamMode.Read);

            byte[] buf = new byte[data.Length];
            int dataLn = cs.Read(buf, 0, buf.Length);

            byte[] decData = new byte[dataLn];
            for ( int i = 0; i < dataLn; i++ )
            {
                decData[i] = buf[i];
            }

            return decData;
        }
        /// <summary>
        /// Starts as true and is set by each Decrypt call. It is true when the text carried no
        /// signature or the signature did not match, and false after a successful check.
        /// </summary>
        public bool SignatureFail
        {
            get { return _signFail; }  
            set { _signFail = value;}  
        }

        #region Private
        /// <summary>
        /// Expects the child elements ChyperInfo/key and ChyperInfo/iv, each holding Base64 that
        /// decodes to exactly 8 bytes, and SignInfo/DSAKeyValue holding the DSA key.
        /// </summary>
        private void _init( XmlNode el)
        {
            bool error = true;
            try
            {
                XmlNode node = el.SelectSingleNode("ChyperInfo/key");
                _desKey = Convert.FromBase64String( node.InnerText );
                if (_desKey.Length != 8)
                    throw new CryptographicException("Wrong security configuration");

                node = el.SelectSingleNode("ChyperInfo/iv");
                _desIv = Convert.FromBase64String(node.InnerText);
                if (_desIv.Length != 8)
                    throw new CryptographicException("Wrong security configuration");

                _sa = new DESCryptoServiceProvider();
                _sa.Mode = CipherMode.CBC;
                _sa.Padding = PaddingMode.PKCS7;
                _sa.KeySize = 64;
                _sa.BlockSize = 64;

                // The DSAKeyValue node is written back out as an XML string because FromXmlString
                // takes text, not a node.
                node = el.SelectSingleNode("SignInfo/DSAKeyValue");
                StringWriter sw = new StringWriter();
                XmlTextWriter xw = new XmlTextWriter(sw);
                node.WriteTo(xw);

                string xmlstr = sw.ToString();

                DSA = new DSACryptoServiceProvider();
                DSA.FromXmlString(xmlstr);

                // Reached only when every step succeeded. A missing node, bad Base64 or a wrong
                // length ends in the catch, and the check below replaces it with one generic
                // exception.
                error = false;
            }
            catch (Exception ex)
            {
                string s=ex.Message;
            }

            if (error)
                throw new Exception("Wrong security configuration");
        }

        /// <summary>
        /// Writes the bytes as decimal values separated by spaces, 16 per line, to the trace
        /// output. For example, 20 bytes give one line of 16 values and one line of 4.
        /// </summary>
        private void dump( string title, byte[] data )
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0 && i % 16 == 0)
                    sb = sb.Append("\r\n");

                sb = sb.Append(data[i].ToString()).Append(" ");
            }
            System.Diagnostics.Trace.WriteLine(String.Format("{0}\r\n----------------\r\n{1}\r\n---------------\r\n",title,sb.ToString()));
        }

        /// <summary>
        /// The plaintext before encryption is one byte with the signature length (0 when unsigned),
        /// then the signature bytes, then the data. The length is held in a single byte, so it can
        /// only express 0 to 255.
        /// </summary>
        private byte[] _encode(byte[] data, bool sign)
        {
            ICryptoTransform cf = _sa.CreateEncryptor(_desKey, _desIv);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, cf, CryptoStreamMode.Write);

            if (sign)
            {
                byte[] hash = _hash(data);
                DSASignatureFormatter dsf = new DSASignatureFormatter(DSA);
                dsf.SetHashAlgorithm("SHA1");
                byte[] sig = dsf.CreateSignature(hash);

                cs.WriteByte((byte)sig.Length);
                cs.Write( sig, 0 ,sig.Length );
            }
            else
            {
                cs.WriteByte((byte)0);
            }

            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();

            return ms.ToArray();
        }
        /// <summary>
        /// Reads the layout written by _encode in the same order: the length byte, then the
        /// signature, then the rest as data.
        /// </summary>
        private byte[] _decode(byte[] data)
        {
            ICryptoTransform cf = _sa.CreateDecryptor(_desKey, _desIv);
            MemoryStream ms = new MemoryStream( data );
            CryptoStream cs = new CryptoStream(ms, cf, CryptoStreamMode.Read);

            int signLn = cs.ReadByte();
            byte[] signature = new byte[signLn];
            if (signLn > 0)
            {
                if (signLn != cs.Read(signature, 0, signLn))
                {
                    throw new Exception( "Wrong signature" );
                }
            }
            else
            {
                SignatureFail = true;
            }

            // The ciphertext length minus the header bytes is an upper bound on the data length,
            // because padding adds at least one byte. For 10 unsigned data bytes the ciphertext is
            // 16 bytes and this buffer is 15.
            byte[] buf = new byte[data.Length - signLn-1];
            int dataLn = cs.Read(buf, 0, buf.Length);
            byte[] decData = new byte[dataLn];
            for (int i = 0; i < dataLn; i++)
            {
                decData[i] = buf[i];
            }
            
            if ( signLn > 0)
            {
                // The signature is checked over the decrypted data, so any change to the data
                // after signing sets SignatureFail.
                byte[] dataHash = _hash(decData);
                DSASignatureDeformatter dsf = new DSASignatureDeformatter(DSA);
                dsf.SetHashAlgorithm("SHA1");
                SignatureFail = ! dsf.VerifySignature( dataHash, signature );
            }

            return decData;
        }
        #endregion

        SymmetricAlgorithm _sa;
        bool _signFail = true;
        byte[] _desKey=null;
        byte[] _desIv;
        Encoding _textConverter = new UTF8Encoding();
        DSACryptoServiceProvider DSA = null;
    }
    #endregion
}
