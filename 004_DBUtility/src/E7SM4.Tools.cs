/*
 * Wraps the SM4 and AES block ciphers from the Com.FirstSolver.Security library to turn UTF-8 text
 * into ciphertext, given back as both hex and Base64, and to turn Base64 ciphertext back into
 * text. IniSM4Key must be called first. It stores the cipher mode and padding, decodes the key and
 * IV strings into mSecretKey and mIV according to their source, and then runs an SM4 self-test
 * whose outcome becomes its success flag. AESExecute, SM4Execute and DesSM4Execute each build a
 * fresh cipher object from that shared state on every call, and report results through ref success
 * and error arguments instead of throwing. GetVector separately derives bytes from an SM3 hash of
 * mZ and a counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Com.FirstSolver.Security;

namespace DBUtility
{
    /// <summary>
    /// 安全模块
    /// </summary>
    public class E7SM4FJ
    {
        #region  字段
        /// <summary>
        /// 密钥。SM4分组大小为128比特，即16字节
        /// </summary>
        private byte[] mSecretKey;


        /// <summary>
        /// 16字节
        /// </summary>
        private byte[] mIV;

        /// <summary>
        /// Prefix that GetVector hashes ahead of the ordinal; nothing else in the class reads it.
        /// </summary>
        private byte[] mZ;

        /// <summary>
        /// Cipher mode set by IniSM4Key and used by all three execute methods; when it is CTR the
        /// cipher is initialised without mIV.
        /// </summary>
        private CipherMode mode;

        /// <summary>
        /// Padding mode set by IniSM4Key; DesSM4Execute must run with the same value that was used
        /// when the data was encrypted.
        /// </summary>
        private PaddingMode padding;
        #endregion

        #region  属性

        /// <summary>
        /// Key text exactly as passed to IniSM4Key, before it is decoded into mSecretKey.
        /// </summary>
        public String SecretKeyStr { get; set; }

        /// <summary>
        /// IV text exactly as passed to IniSM4Key, before it is decoded into mIV.
        /// </summary>
        public String IVStr { get; set; }
        /// <summary>
        /// 加密类型 AES 、SM4
        /// </summary>
        private E7SM4JMEnum jmType;
        #endregion

        #region SM4

        /// <summary>
        /// Expected AES ECB decryption results, one 16-byte row per key size; AESSelfTest picks row
        /// i &gt;&gt; 1, so row 0 is for 16-byte keys, row 1 for 24-byte keys and row 2 for 32-byte
        /// keys.
        /// </summary>
        readonly byte[,] aes_test_ecb_dec = {
            {
                    0x44, 0x41, 0x6A, 0xC2, 0xD1, 0xF5, 0x3C, 0x58,
                    0x33, 0x03, 0x91, 0x7E, 0x6B, 0xE9, 0xEB, 0xE0
            },
            {
                    0x48, 0xE3, 0x1E, 0x9E, 0x25, 0x67, 0x18, 0xF2,
                    0x92, 0x29, 0x31, 0x9C, 0x19, 0xF1, 0x5B, 0xA4
            },
            {
                    0x05, 0x8C, 0xCF, 0xFD, 0xBB, 0xCB, 0x38, 0x2D,
                    0x1F, 0x6F, 0x56, 0x58, 0x5D, 0x8A, 0x4A, 0xDE
            }
        };

        /// <summary>
        /// Expected AES ECB encryption results, indexed the same way as aes_test_ecb_dec.
        /// </summary>
        readonly byte[,] aes_test_ecb_enc = {
            {
                    0xC3, 0x4C, 0x05, 0x2C, 0xC0, 0xDA, 0x8D, 0x73,
                    0x45, 0x1A, 0xFE, 0x5F, 0x03, 0xBE, 0x29, 0x7F
            },
            {
                    0xF3, 0xF6, 0x75, 0x2A, 0xE8, 0xD7, 0x83, 0x11,
                    0x38, 0xF0, 0x41, 0x56, 0x06, 0x31, 0xB1, 0x14
            },
            {
                    0x8B, 0x79, 0xEE, 0xCC, 0x93, 0xA0, 0xEE, 0x5D,
                    0xFF, 0x30, 0xB4, 0xEA, 0x21, 0x63, 0x6D, 0xA4
            }
        };


        /// <summary>
        /// Expected AES CBC decryption results, compared against prv in AESSelfTest, with the row
        /// chosen by key size as in the ECB tables.
        /// </summary>
        readonly byte[,] aes_test_cbc_dec = {
            {
                    0xFA, 0xCA, 0x37, 0xE0, 0xB0, 0xC8, 0x53, 0x73,
                    0xDF, 0x70, 0x6E, 0x73, 0xF7, 0xC9, 0xAF, 0x86
            },
            {
                    0x5D, 0xF6, 0x78, 0xDD, 0x17, 0xBA, 0x4E, 0x75,
                    0xB6, 0x17, 0x68, 0xC6, 0xAD, 0xEF, 0x7C, 0x7B
            },
            {
                    0x48, 0x04, 0xE1, 0x81, 0x8F, 0xE6, 0x29, 0x75,
                    0x19, 0xA3, 0xE8, 0x8C, 0x57, 0x31, 0x04, 0x13
            }
        };

        /// <summary>
        /// Expected AES CBC encryption results, compared against chn1, the last ciphertext block,
        /// in AESSelfTest.
        /// </summary>
        readonly byte[,] aes_test_cbc_enc = {
            {
                    0x8A, 0x05, 0xFC, 0x5E, 0x09, 0x5A, 0xF4, 0x84,
                    0x8A, 0x08, 0xD3, 0x28, 0xD3, 0x68, 0x8E, 0x3D
            },
            {
                    0x7B, 0xD9, 0x66, 0xD5, 0x3A, 0xD8, 0xC1, 0xBB,
                    0x85, 0xD2, 0xAD, 0xFA, 0xE8, 0x7B, 0xB1, 0x04
            },
            {
                    0xFE, 0x3C, 0x53, 0x65, 0x3E, 0x2F, 0x45, 0xB5,
                    0x6F, 0xCD, 0x88, 0xB2, 0xCC, 0x89, 0x8F, 0xF0
            }
        };


        /// <summary>
        /// SM4SelfTest uses entry 0 as both key and plaintext, entry 2 as the expected result after
        /// one encryption, and entry 3 as the expected result after one million chained
        /// encryptions.
        /// </summary>
        readonly byte[][] sm4_test_ecb_enc =
        {
            new byte[]
	        {
		        0x01,0x23,0x45,0x67,
		        0x89,0xAB,0xCD,0xEF,
		        0xFE,0xDC,0xBA,0x98,
		        0x76,0x54,0x32,0x10
	        },
            new byte[]
	        {
		        0x01,0x23,0x45,0x67,
		        0x89,0xAB,0xCD,0xEF,
		        0xFE,0xDC,0xBA,0x98,
		        0x76,0x54,0x32,0x10
	        },
            new byte[]
	        {
		        0x68,0x1E,0xDF,0x34,0xD2,0x06,0x96,0x5E,
		        0x86,0xB3,0xE9,0x4F,0x53,0x6E,0x42,0x46
	        },
            new byte[]
	        {
		        0x59,0x52,0x98,0xC7,0xC6,0xFD,0x27,0x1F,
		        0x04,0x02,0xF8,0x04,0xC3,0x3D,0x3F,0x66
	        },
        };
        #endregion

        /// <summary>
        /// 初始化密钥
        /// </summary>
        /// <param name="_SecretKeyStr">密钥</param>
        /// <param name="_IVStr">IV 向量字符串</param>
        public void IniSM4Key(JKMSource _JKMSource, E7SM4JMEnum _jmType, CipherMode _mode, PaddingMode _padding,
                              string _SecretKeyStr, string _IVStr, ref bool success, ref string error)
        {
            // Outputs are reset first, so the caller gets a definite result even if decoding
            // throws part-way.
            success = false;
            error = "";
            try
            {

                this.jmType = _jmType;
                this.mode = _mode;
                this.padding = _padding;

                this.SecretKeyStr = _SecretKeyStr;
                this.IVStr = _IVStr;
                // For JDD the key and IV each pass through two hex conversion helpers; a value
                // that is neither JDD nor FJM leaves mSecretKey and mIV as they were.
                if (_JKMSource == JKMSource.JDD)
                {
                    //base64(sm4(hex16('123456')));
                    //转换成base64以后的字符串
                    string keyBase64 = HexTools.HexStringSToByteArray1(this.SecretKeyStr);
                    string IVBase64 = HexTools.HexStringSToByteArray1(this.IVStr);

                    //密钥字符串转换成字节数组
                    this.mSecretKey = HexTools.strToToHexByte(keyBase64); ;
                    //IV 转直接数组
                    this.mIV = HexTools.strToToHexByte(IVBase64);
                }
                else if (_JKMSource == JKMSource.FJM)
                {
                    //支付公司的密钥和向量默认是16进制的。
                    //Com.FirstSolver.Security 下的 Base64 是编码后的Base64字符串
                    this.mSecretKey = Com.FirstSolver.Security.Base64.DecodeBase64(_SecretKeyStr);
                    // Here both strings are Base64, so one decode yields the raw bytes; a
                    // malformed string throws and ends up in the catch block.
                    this.mIV = Com.FirstSolver.Security.Base64.DecodeBase64(_IVStr);
                }
            
                //自检验证
                error = SM4SelfTest();
                // The self-test uses its own fixed key, not mSecretKey, so success reflects the
                // SM4 implementation and says nothing about the decoded key; it runs a million
                // block encryptions, so this call is slow.
                if (error != "")
                {
                    success = false;
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                success = false;
                // Any exception, including one from a bad key or IV string, is reported through
                // error rather than rethrown.
                error = ex.Message;
            }

        }

        /// <summary>
        /// 生成一个字符串执行结果
        /// </summary>
        /// <param name="msg">要加密的字符串</param>
        /// <param name="success">执行结果</param>
        /// <param name="error">执行异常信息</param>
        /// <param name="base64Str">计算出来的Base64串</param>
        /// <param name="hex16Str">计算出来的16进制的串</param>
        public void AESExecute(string msg, ref bool success, ref string error, ref string base64Str, ref string hex16Str)
        {
            // All outputs are cleared up front, so on failure base64Str and hex16Str are empty
            // rather than holding an earlier result.
            base64Str = "";
            hex16Str = "";
            success = false;
            error = "";
            try
            {
                //使用 UTF8格式  GBK格式会有问题，订单有时候会多了一个字节。 
                byte[] inputBuf = System.Text.Encoding.UTF8.GetBytes(msg);
      
                // The cipher appends its output to this list, which is then turned into an array
                // for both encodings.
                List<byte> outputBuf = new List<byte>();

                // IV_OFF is passed as the AES constructor's fourth argument and is always 0 here.
                UInt32 IV_OFF = Convert.ToUInt32(0);
                // A new cipher is built on each call from the shared key, mode and padding, and
                // IniSM4Key must have run first to fill mSecretKey and mIV.
                using (AES enc = new AES(CipherDirection.ENCRYPT, mode, this.padding, IV_OFF))
                {
                    // In CTR mode no IV is passed; every other mode uses mIV.
                    if (mode.Equals(CipherMode.CTR))
                    {
                        enc.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        enc.Initialize(mSecretKey, mIV);
                    }
                    // The whole message goes through in one final call; a false return becomes the
                    // 加密失败 error.
                    if (enc.TransformFinalBlock(inputBuf, 0, inputBuf.Length, outputBuf))
                    {
                        // Both encodings are made from the same bytes, so hex16Str and base64Str
                        // always describe the same ciphertext.
                        hex16Str = Com.FirstSolver.Security.Utils.ToString(outputBuf.ToArray());
                        base64Str = Convert.ToBase64String(outputBuf.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "加密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
        }

        /// <summary>
        /// Same flow as AESExecute but with the SM4 cipher, whose constructor takes no offset
        /// argument; its Base64 output is the input DesSM4Execute expects.
        /// </summary>
        public void SM4Execute(string msg, ref bool success, ref string error, ref string base64Str, ref string hex16Str)
        {
            base64Str = "";
            hex16Str = "";
            success = false;
            error = "";

            try
            {
                //使用 UTF8格式  GBK格式会有问题，订单有时候会多了一个字节。 
                byte[] inputBuf = System.Text.Encoding.UTF8.GetBytes(msg);
                List<byte> outputBuf = new List<byte>();

                using (SM4 enc = new SM4(CipherDirection.ENCRYPT, mode, this.padding))
                {
                    if (mode.Equals(CipherMode.CTR))
                    {
                        enc.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        enc.Initialize(mSecretKey, mIV);
                    }
                    if (enc.TransformFinalBlock(inputBuf, 0, inputBuf.Length, outputBuf))
                    {
                        hex16Str = Com.FirstSolver.Security.Utils.ToString(outputBuf.ToArray());
                        base64Str = Convert.ToBase64String(outputBuf.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "加密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }

        }

        /// <summary>
        /// Reverses SM4Execute: the key, IV, mode and padding must be the ones the text was
        /// encrypted with, and the recovered bytes are read as UTF-8 to match the encoding
        /// SM4Execute uses.
        /// </summary>
        public void DesSM4Execute(String base64Str, ref bool success, ref string error, ref string msg)
        {
            msg = "";
            success = false;
            error = "";

            try
            {
                List<byte> outputBuf = new List<byte>();

                using (SM4 enc = new SM4(CipherDirection.DECRYPT, mode, this.padding))
                {
                    if (mode.Equals(CipherMode.CTR))
                    {
                        enc.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        enc.Initialize(mSecretKey, mIV);
                    }
                   
                    // Decoding happens inside the try, so an invalid Base64 string shows up as a
                    // FormatException message in error.
                    byte[] inputGBKStrs = Convert.FromBase64String(base64Str);

                    outputBuf.Clear();


                    if (enc.TransformFinalBlock(inputGBKStrs, 0, inputGBKStrs.Length,outputBuf ))
                    {
                        // Read as UTF-8 because SM4Execute encodes with UTF-8; any other encoding
                        // would garble non-ASCII text.
                        msg = Encoding.UTF8.GetString(outputBuf.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "解密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }

        }



        /// <summary>
        ///  AES 自检
        /// </summary>
        private string AESSelfTest()
        {
            String result = "";
            try
            {
                //ECB check
                for (uint i = 0; i < 6; i++)
                {

                    // Each pass feeds the cipher's output back in as the next input, so the final
                    // buf depends on all 10000 passes.
                    byte[] buf = new byte[16];
                    Array.Clear(buf, 0, buf.Length);
                    List<byte> totalCipherled = new List<byte>();

                    CipherDirection dir;

                    byte[,] tmpBuf;


                    // Even i decrypts and odd i encrypts, while i >> 1 picks the key size, so the
                    // six passes cover both directions for each of three key sizes.
                    if (i % 2 == 0)
                    {
                        dir = CipherDirection.DECRYPT;
                        tmpBuf = aes_test_ecb_dec;
                    }
                    else
                    {
                        dir = CipherDirection.ENCRYPT;
                        tmpBuf = aes_test_ecb_enc;
                    }
                    using (AES ecbTest = new AES(dir, CipherMode.ECB, PaddingMode.ANSIX923, 0))
                    {

                        // Operator precedence makes this (128 + (i >> 1) * 64) >> 3, a key length
                        // in bytes: i = 0 or 1 gives 128 >> 3 = 16, i = 2 or 3 gives 192 >> 3 =
                        // 24, and i = 4 or 5 gives 256 >> 3 = 32.
                        byte[] ecbBuf = new byte[128 + (i >> 1) * 64 >> 3];
                        Array.Clear(ecbBuf, 0, ecbBuf.Length);

                        ecbTest.Initialize(ecbBuf, null);

                        // Only the first 16 bytes of each output are copied back into buf, so any
                        // extra bytes beyond one block are dropped before the next pass.
                        for (int j = 0; j < 10000; j++)
                        {
                            totalCipherled.Clear();
                            ecbTest.TransformFinalBlock(buf, 0, buf.Length, totalCipherled);
                            Array.Copy(totalCipherled.ToArray(), buf, buf.Length);
                        }
                    }
                    for (int j = 0; j < 16; j++)
                    {
                        // Compares the final block with the row for this key size and stops at the
                        // first mismatch.
                        if (buf[j] != (tmpBuf[i >> 1, j]))
                        {
                            result = "ECB自检失败！"; //일치하지 않습니다.
                            return result;
                        }
                    }
                }

                //CBC check
                for (uint i = 0; i < 6; i++)
                {
                    byte[] prv = new byte[16];
                    Array.Clear(prv, 0, prv.Length);

                    byte[] chn1 = new byte[16];
                    Array.Clear(chn1, 0, chn1.Length);

                    byte[] iv = new byte[16];
                    Array.Clear(iv, 0, iv.Length);

                    List<byte> totalCipherled = new List<byte>();

                    CipherDirection dir;
                    byte[,] tmpBuf;

                    if (i % 2 == 0)
                    {
                        dir = CipherDirection.DECRYPT;
                        tmpBuf = aes_test_cbc_dec;
                    }
                    else
                    {
                        dir = CipherDirection.ENCRYPT;
                        tmpBuf = aes_test_cbc_enc;
                    }


                    using (AES aes_test_cbc = new AES(dir, CipherMode.CBC, PaddingMode.ANSIX923, 0))
                    {
                        // Same key length rule as the ECB loop: 16, 24 or 32 bytes depending on i
                        // >> 1.
                        byte[] cbcBuf = new byte[128 + (i >> 1) * 64 >> 3];

                        Array.Clear(cbcBuf, 0, cbcBuf.Length);
                        aes_test_cbc.Initialize(cbcBuf, iv);

                        for (int j = 0; j < 10000; j++)
                        {
                            totalCipherled.Clear();
                            // Each of the 10000 blocks goes through TransformBlock on the same
                            // cipher object, and the first 16 output bytes replace prv.
                            aes_test_cbc.TransformBlock(prv, 0, prv.Length, totalCipherled);
                            Array.Copy(totalCipherled.ToArray(), prv, prv.Length);
                            // When encrypting, the blocks are swapped: prv takes the block chn1
                            // held before, and chn1 takes the newest output.
                            if (dir.Equals(CipherDirection.ENCRYPT))
                            {
                                byte[] tmp = new byte[16];

                                chn1.CopyTo(tmp, 0);
                                prv.CopyTo(chn1, 0);
                                tmp.CopyTo(prv, 0);
                            }
                        }

                        aes_test_cbc.TransformFinalBlock(null, 0, 0, totalCipherled);
                        // Encryption is checked on chn1, the last ciphertext block; decryption is
                        // checked on prv, the last output block.
                        if (dir.Equals(CipherDirection.ENCRYPT))
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if (chn1[j] != tmpBuf[i >> 1, j])
                                {
                                    result = "CBC自检失败！";
                                    return result;
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if (prv[j] != tmpBuf[i >> 1, j])
                                {
                                    result = "CBC自检失败！"; //일치하지 않습니다.
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = "CBC自检异常！"; //일치하지 않습니다.
            }
            return result;
        }


        /// <summary>
        ///  SM4 自检
        /// </summary>
        private string SM4SelfTest()
        {
            String result = "";
            try
            {
                // Key and block are separate arrays because buf is overwritten by each output
                // while key must stay fixed.
                byte[] key = new byte[16];
                byte[] buf = new byte[16];
                List<byte> outputBuf = new List<byte>();
                //ECB-SM4  自检

                Array.Copy(sm4_test_ecb_enc[0], buf, 16);
                Array.Copy(sm4_test_ecb_enc[0], key, 16);

                // ECB needs no IV, and each call here processes one 16-byte block.
                using (SM4 sm4test = new SM4(CipherDirection.ENCRYPT, CipherMode.ECB, PaddingMode.ANSIX923))
                {
                    //计算
                    sm4test.Initialize(key, null);


                    outputBuf.Clear();
                    sm4test.TransformFinalBlock(buf, 0, buf.Length, outputBuf);
                    Array.Copy(outputBuf.ToArray(), buf, buf.Length);

                    // First check: a single encryption must equal entry 2.
                    for (int i = 0; i < 16; i++)
                    {
                        if (buf[i] != sm4_test_ecb_enc[2][i])
                        {
                            result = "ECB自检失败！"; //일치하지 않습니다.
                            return result;
                        }
                    }

                    // Starting at 1 counts the encryption already done, so after this loop the
                    // block has been encrypted 1,000,000 times in total, with only the first 16
                    // output bytes fed back each time.
                    for (int i = 1; i < 1000000; i++)
                    {
                        outputBuf.Clear();
                        sm4test.TransformFinalBlock(buf, 0, buf.Length, outputBuf);
                        Array.Copy(outputBuf.ToArray(), buf, buf.Length);
                    }

                    // Second check, against entry 3, after the full chain.
                    for (int i = 0; i < 16; i++)
                    {
                        if (buf[i] != sm4_test_ecb_enc[3][i])
                        {
                            result = "ECB自检失败！"; //일치하지 않습니다.
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the cipher is returned as a self-test error rather than
                // thrown, so IniSM4Key treats it as a failed check.
                result = "ECB自检异常！"; //일치하지 않습니다.
            }
            return result;
        }

        /// <summary>
        /// Hashes mZ followed by the four bytes of ordinal, most significant first (0x01020304
        /// gives 01 02 03 04), then copies the first output.Length bytes of the 32-byte SM3 digest
        /// into output; an output longer than 32 bytes makes Array.Copy throw.
        /// </summary>
        public void GetVector(UInt32 ordinal, byte[] output)
        {
            using (SM3 sm3 = new SM3())
            {
                sm3.BlockUpdate(mZ);
                sm3.Update((byte)((ordinal >> 24) & 0xFF));
                sm3.Update((byte)((ordinal >> 16) & 0xFF));
                sm3.Update((byte)((ordinal >> 8) & 0xFF));
                sm3.Update((byte)(ordinal & 0xFF));
                Array.Copy(sm3.DoFinal(), 0, output, 0, output.Length);
            }
        }
    }

    /// <summary>
    /// 使用加密类型
    /// </summary>
    public enum E7SM4JMEnum
    {
        /// <summary>
        /// IniSM4Key stores the chosen value in jmType; the execute methods do not read it, because
        /// the caller picks AESExecute or SM4Execute directly.
        /// </summary>
        AES加密 = 0,

        SM4加密 = 1,
    }
}
