/*
 * Computes meal-order charges and evaluates charging formulas written in a bracketed keyword
 * language. CYDiancan hands database work to the data-access class of the same name, opened on the
 * database named by the LTPCache. It sums price times portions and withheld amount times portions
 * over an employee's order rows to get the amount still to charge. cyJYGS rewrites a formula into
 * code for CustomEval.eval in a fixed order: it fills in the server-date placeholder, expands
 * #...# spans using 包含( or 不包含( into OR chains, rewrites keywords and operators, and finally
 * substitutes [消费次数] with a count. GetResult and ValidGsText run this same pipeline but differ in
 * the count they pass and in how they report failure, while GetXFCount counts matching bill rows
 * in SQL and two reflection helpers read and write properties by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DAL.WelleTra;
using Model.WelleTra;
using DBUtility;
using Model;
using LTP.Common;

namespace BLL.WelleTra
{
    /// <summary>
    /// 点菜业务逻辑
    /// </summary>
    public class CYDiancan
    {
        /// <summary>
        /// 更新交易状态
        /// </summary>
        /// <param name="list"></param>
        /// <param name="jyRq"></param>
        /// <returns></returns>
        public bool UpdateState(LTPCache mac, List<Model.WelleTra.CYDiancan> list, string jyRq)
        {
            // Opens the data-access object on the database named by mac and passes mac.ID along
            // with the list and date; the returned flag is whatever the data layer reports.
            DAL.WelleTra.CYDiancan bll = new DAL.WelleTra.CYDiancan(mac.DBName);
            return bll.UpdateState(list, jyRq, mac.ID);
        }

        /// <summary>
        /// 判断是否有点菜记录
        /// </summary>
        /// <param name="empid"></param>
        /// <returns></returns>
        public static bool HasDC(LTPCache mac, int empid, string cc, DateTime bcjcRq, ref List<Model.WelleTra.CYDiancan> listDC, 
            ref decimal totalFee, ref decimal ykTotalFee, ref decimal feeSY, ref List<string> msgOtherList)
        {
            // Returns true only when the employee appears in the base list for this meal, canteen
            // and date and also has at least one order row. On every false path the three amounts
            // are zero and listDC is a fresh empty list, unless GetList has already replaced it.
            DAL.WelleTra.CYDiancan dal = new DAL.WelleTra.CYDiancan(mac.DBName);

            // The base list for this meal, canteen and date decides whether the employee's order
            // rows are looked up at all; a null list ends the method with false.
            List<CYDiancanBase> listCph30 = dal.GetBaseModelCache60(cc, mac.Shitang, bcjcRq);

            // All ref amounts are reset before any check, so callers never see values left from an
            // earlier call; msgOtherList is not reset and must already exist, because lines are
            // appended to it.
            feeSY = 0;
            totalFee = 0;
            ykTotalFee = 0;
            listDC = new List<Model.WelleTra.CYDiancan>();
            if (listCph30 != null)
            {
                // Membership test only: the matched base row is used just to check that it exists.
                CYDiancanBase m = listCph30.Where(c => c.UserId == empid).FirstOrDefault();
                if (m != null)
                {
                    listDC = dal.GetList(cc, mac.Shitang, bcjcRq, empid);
                    if (listDC != null && listDC.Count > 0)
                    {
                        Model.WelleTra.CYDiancan dc = null;
                        // Messages are appended in a fixed order: row count, full total, withheld
                        // total, then amount still to charge.
                        msgOtherList.Add(String.Format("合计点了:{0}餐", listDC.Count));
                        for (int i = 0; i < listDC.Count; i++)
                        {
                            dc = listDC[i];
                            // Example: rows (Jiage 12, Fenshu 2, Yukou 5) and (Jiage 8, Fenshu 1,
                            // Yukou 8) give totalFee 24+8=32 and ykTotalFee 10+8=18.
                            totalFee += (dc.Jiage * dc.Fenshu);//总额
                            ykTotalFee += dc.Yukou * dc.Fenshu;//预扣总额
                        }
                        // The amount still to charge is full price minus what was already
                        // withheld; for the example above 32-18=14, and it goes negative if
                        // withheld amounts exceed prices.
                        feeSY = totalFee - ykTotalFee;//算应扣金额
                        msgOtherList.Add(String.Format("餐次合计:{0}元", totalFee));
                        msgOtherList.Add(String.Format("预扣合计:{0}元", ykTotalFee));
                        msgOtherList.Add(String.Format("待扣合计:{0}元", feeSY));
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 获取应扣费金额
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="empid"></param>
        /// <param name="cc"></param>
        /// <param name="bcjcRq"></param>
        /// <returns></returns>
        public static decimal GetFee(LTPCache mac, int empid, string cc, DateTime bcjcRq,ref List<Model.WelleTra.CYDiancan> listDC)
        {
            // Same arithmetic as HasDC but without the base-list membership check or messages; the
            // rows come straight from GetList and are handed back through listDC.
            DAL.WelleTra.CYDiancan dal = new DAL.WelleTra.CYDiancan(mac.DBName);
            listDC = dal.GetList(cc, mac.Shitang, bcjcRq, empid);
            Model.WelleTra.CYDiancan dc = null;

            decimal feeSY = 0;//应收总额 
            decimal totalFee = 0;//总额
            decimal ykTotalFee = 0;//预扣总额
            #region 由预扣金额合计算实际应该扣的金额
            // With no rows the loop does nothing and the method returns 0.
            for (int i = 0; i < listDC.Count; i++)
            {
                dc = listDC[i];
                totalFee += (dc.Jiage * dc.Fenshu);//总额
                ykTotalFee += dc.Yukou * dc.Fenshu;//预扣总额
            }
            feeSY = totalFee - ykTotalFee;//算应扣金额

            #endregion
            return feeSY;
        }

        /// <summary>
        /// Same body as GetFee: loads the same rows and returns total price minus total withheld.
        /// </summary>
        public static decimal GetFee11(LTPCache mac, int empid, string cc, DateTime bcjcRq, ref List<Model.WelleTra.CYDiancan> listDC)
        {
            DAL.WelleTra.CYDiancan dal = new DAL.WelleTra.CYDiancan(mac.DBName);
            listDC = dal.GetList(cc, mac.Shitang, bcjcRq, empid);
            Model.WelleTra.CYDiancan dc = null;

            decimal feeSY = 0;//应收总额 
            decimal totalFee = 0;//总额
            decimal ykTotalFee = 0;//预扣总额
            #region 由预扣金额合计算实际应该扣的金额
            for (int i = 0; i < listDC.Count; i++)
            {
                dc = listDC[i];
                totalFee += (dc.Jiage * dc.Fenshu);//总额
                ykTotalFee += dc.Yukou * dc.Fenshu;//预扣总额
            }
            feeSY = totalFee - ykTotalFee;//算应扣金额

            #endregion
            return feeSY;
        }
    }

    /// <summary>
    /// Builds executable expressions from charging formulas written with bracketed Chinese keywords
    /// and evaluates them; the private constants pair each keyword with the operator text it
    /// becomes.
    /// </summary>
    public class cyJYGS
    {
        /// <summary>
        /// 如果
        /// </summary>
        private const string KeyWord_IF = "[如果]";
        /// <summary>
        /// 否则
        /// </summary>
        private const string KeyWord_ELSE = "[否则]";
        /// <summary>
        /// 否则如果
        /// </summary>
        private const string KeyWord_ELSEIF = "[否则如果]";
        /// <summary>
        /// 并且
        /// </summary>
        private const string KeyWord_AND = "[并且]";
        /// <summary>
        /// 或者
        /// </summary>
        private const string KeyWord_OR = "[或者]";
        /// <summary>
        /// and
        /// </summary>
        private const string KeyWord_AND1 = "and";
        /// <summary>
        /// or
        /// </summary>
        private const string KeyWord_OR1 = "or";
        /// <summary>
        /// AND
        /// </summary>
        private const string KeyWord_AND2 = "AND ";
        /// <summary>
        /// OR
        /// </summary>
        private const string KeyWord_OR2 = "OR ";
        /// <summary>
        /// 等于
        /// </summary>
        private const string KeyWord_EQUALS = "[等于]";
        /// <summary>
        /// 不等于
        /// </summary>
        private const string KeyWord_NOEQUALS = "[不等于]";
        /// <summary>
        /// 大于
        /// </summary>
        private const string KeyWord_DAYU = "[大于]";
        /// <summary>
        /// 小于
        /// </summary>
        private const string KeyWord_XIAOYU = "[小于]";
        /// <summary>
        /// 大于等于
        /// </summary>
        private const string KeyWord_DYUDYU = "[大于等于]";
        /// <summary>
        /// 小于等于
        /// </summary>
        private const string KeyWord_XYUDYU = "[小于等于]";

        /// <summary>
        /// 如果
        /// </summary>
        private const string KeyWord_IF1 = " IF ";
        /// <summary>
        /// 否则
        /// </summary>
        private const string KeyWord_ELSE1 = " ELSE ";
        /// <summary>
        /// 则
        /// </summary>
        private const string KeyWord_THEN = " THEN ";
        /// <summary>
        /// 等于
        /// </summary>
        private const string KeyWord_EQUALS1 = " = ";
        /// <summary>
        /// 不等于
        /// </summary>
        private const string KeyWord_NOEQUALS1 = " != ";

        /// <summary>
        /// 最后的表达式必需以 r1赋值
        /// </summary>
        private const string KeyWord_Return_Result0 = " var r0=0; ";
        /// <summary>
        /// 最后的表达式必需以 r1赋值
        /// </summary>
        private const string KeyWord_Return_Result1 = " var r1=1; ";

        /// <summary>
        /// 如果
        /// </summary>
        private const string KeyWord_IF_Result = " if ";
        /// <summary>
        /// 否则
        /// </summary>
        private const string KeyWord_ELSE_Result = " else ";
        /// <summary>
        /// 否则如果
        /// </summary>
        private const string KeyWord_ELSEIF_Result = " else if ";
        /// <summary>
        /// 并且
        /// </summary>
        private const string KeyWord_AND_Result = " && ";
        /// <summary>
        /// 或者
        /// </summary>
        private const string KeyWord_OR_Result = " || ";
        /// <summary>
        /// 等于
        /// </summary>
        private const string KeyWord_EQUALS_Result = " == ";
        /// <summary>
        /// 不等于
        /// </summary>
        private const string KeyWord_NOEQUALS_Result = " != ";
        /// <summary>
        /// 大于
        /// </summary>
        private const string KeyWord_DAYU_Result = " > ";
        /// <summary>
        /// 小于
        /// </summary>
        private const string KeyWord_XIAOYU_Result = " < ";
        /// <summary>
        /// 大于等于
        /// </summary>
        private const string KeyWord_DYUDYU_Result = " >= ";
        /// <summary>
        /// 小于等于
        /// </summary>
        private const string KeyWord_XYUDYU_Result = " <= ";

        /// <summary>
        /// 消费次数
        /// </summary>
        private const string KeyWord_Count = "[消费次数]";

        /// <summary>
        /// 生成公式的结果
        /// </summary>
        /// <param name="rContext"></param>
        /// <param name="cardName">卡号</param>
        /// <param name="cc">餐次</param>
        /// <param name="rq">交易日期</param>
        /// <returns></returns>
        public static decimal GetResult(string rContext, int xfCount, string cardName, string cc, DateTime rq)
        {
            // Runs the fixed rewrite pipeline and evaluates the result. -99 is the failure value,
            // returned when eval yields null and when any step throws, including a result that
            // decimal.Parse rejects.
            try
            {
                //替换
                string newGS;
                newGS = rContext;
                #region 比较日期与服务器日期
                // Must run before ReplaceInAndNotIn, which pairs up every '#' in the text; a
                // placeholder left in place would add two extra '#' marks and shift the pairing.
                CompareDay(ref newGS);
                #endregion
                //替换
                ReplaceInAndNotIn(ref newGS);

                //替换关键字
                var strNewGS1 = GetReplaceKeyWord(newGS);

                //替换字段名
                ReplaceFieldNameInGS(xfCount, ref strNewGS1);



                // CustomEval gets the fully rewritten text, and its result is converted through
                // its string form.
                object reObj = CustomEval.eval(strNewGS1);
                if (reObj == null) return -99;
                return decimal.Parse(reObj.ToString());
            }
            catch (Exception ex)
            {
                return -99;
            }
        }

        /// <summary>
        /// 获取某餐某卡的消费次数
        /// </summary>
        /// <param name="cardName">卡号</param>
        /// <param name="cc">哪一餐</param>
        /// <param name="rq">日期</param>
        /// <returns></returns>
        public static int GetXFCount(string cardName, string cc, DateTime rq, string ThisDBName)
        {
            int xfCount = 0;

            try
            {
                // ThisDBName is inserted as a literal prefix in front of both table names, while
                // card, meal and date go in as parameters. The date is compared as the first ten
                // characters of style 120 (yyyy-mm-dd), so the time of day is ignored on both rq
                // and the stored rows.
                string strSql0 = string.Format(@"SELECT COUNT(*) FROM {0}cyBill1Days a
                INNER JOIN {0}cyDEVICE b ON a.jh=b.JH
                WHERE CardName=@CardName AND cc=@cc AND CONVERT(VARCHAR(10),a.rq,120)=@rq",
                ThisDBName);
                // Null card or meal values are sent as empty strings rather than as DBNull.
                SqlParameter[] parameters = {
                    new SqlParameter("@CardName", (object)(cardName ?? "")),
                    new SqlParameter("@cc", (object)(cc ?? "")),
                    new SqlParameter("@rq", (object)rq.ToString("yyyy-MM-dd"))
                };

                object reObj2 = DbHelperSQL.GetSingle(strSql0, parameters);
                // Convert.ToInt32 turns a null scalar into 0.
                xfCount = Convert.ToInt32(reObj2);
            }
            catch (Exception ex)
            {
                // -1 separates a failed query from a real count of zero.
                xfCount = -1;
            }

            return xfCount;
        }

        /// <summary>
        /// 验证公式文本. 运行结果不为0,则输入的公式有问题
        /// </summary>
        /// <param name="checkcode"></param>
        public static int ValidGsText(string rContext)
        {
            // Uses the same pipeline as GetResult but with a fixed count of 2, so a formula can be
            // test-run without card or bill data. A null eval result is reported as 1, a
            // non-integer result makes int.Parse throw, and exceptions reach the caller rather
            // than becoming a code.
            try
            {
                //替换
                string newGS;
                newGS = rContext;

                //测试 数据
                int xfTimes = 2;

                #region 比较日期与服务器日期
                CompareDay(ref newGS);
                #endregion

                ReplaceInAndNotIn(ref newGS);

                //替换关键字
                var strNewGS1 = GetReplaceKeyWord(newGS);

                //替换字段名
                ReplaceFieldNameInGS(xfTimes, ref strNewGS1);



                object reObj = CustomEval.eval(strNewGS1);
                if (reObj == null) return 1;
                return int.Parse(reObj.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 比较日期与服务器日期的逻辑替换
        /// </summary>
        /// <param name="gongshi">公式字符串</param>
        private static void CompareDay(ref string gongshi)
        {
            // Replaces every occurrence of the placeholder with today's local date as a
            // single-quoted yyyy-MM-dd literal; text without the placeholder is left as is.
            var KeyWord_TITLE2 = "#服务器日期#";
            //先判断是否有关键字
            var index = gongshi.IndexOf(KeyWord_TITLE2);
            var index0 = gongshi.IndexOf(KeyWord_TITLE2);
            var boolDXRQ = index0 >= 0;

            //取服务器当前日期
            string dqDate = System.DateTime.Today.ToString("yyyy-MM-dd");

            if (boolDXRQ)
            {
                gongshi = gongshi.Replace(KeyWord_TITLE2, string.Format("'{0}'", dqDate));
            }
        }

        /// <summary>
        /// 替换逻辑的特殊关键字 ：包含(  在(  不包含(
        /// </summary>
        /// <param name="gongshi">公式字符串</param>
        private static void ReplaceInAndNotIn(ref string gongshi)
        {
            // Pairs '#' marks in order (first with second, third with fourth, and so on) and
            // rewrites each #...# span; nothing changes if there are no marks or an odd number of
            // them.
            var strFh = "#";

            var gsTemp0 = "";

            var replaceCount = 0;

            List<int> Indexs = new List<int>();
            List<string> TempValues = new List<string>();
            List<string> temp0 = new List<string>();

            int t0 = 0;
            // Finds every '#' by deleting each found mark from a working copy and adding back the
            // number already deleted. Example: in a#b#c the first search finds 1 and leaves ab#c;
            // the second finds 2 and records 2+1=3, the index in the original text.
            while (true)
            {
                if (Indexs.Count == 0)
                {
                    var len = gongshi.Length;
                    t0 = gongshi.IndexOf(strFh);
                }
                else
                {
                    var len = gsTemp0.Length;
                    t0 = gsTemp0.IndexOf(strFh);
                }

                //判断是否找到要查找的字符，没找到，则跳出循环
                if (t0 < 0) break;

                // 找到了，则指针位置+1,继续查找；
                if (Indexs.Count == 0)
                {
                    gsTemp0 = gongshi.Remove(t0, 1);
                    Indexs.Add(t0);
                }
                else
                {
                    gsTemp0 = gsTemp0.Remove(t0, 1);
                    Indexs.Add(t0 + replaceCount);
                }
                replaceCount++;
            }

            // With an odd count the marks cannot be paired, so the whole rewrite is skipped.
            if (Indexs.Count % 2 == 0 && Indexs.Count > 0)
            {
                //分成几组
                var groupCount = Indexs.Count / 2;

                string subGS = "";


                int t1 = 0;
                int t2 = 0;
                int t3 = 0;
                string tempKey = "";
                string t4 = "";
                string t5 = "";
                string t6 = "";
                for (int i = 1; i <= groupCount; i++)
                {
                    t1 = Indexs[i * 2 - 2];
                    t2 = Indexs[i * 2 - 1];
                    t3 = t2 - t1 + 1;
                    t6 = "";
                    // The span includes both '#' marks, so any span that is kept unchanged keeps
                    // them too.
                    subGS = gongshi.Substring(t1, t3);//取 与(1,2,7) 或 非 (1,2,7)
                    TempValues.Add(subGS);


                    #region 解析 子表达式
                    if (subGS.IndexOf("]包含(") >= 0)
                    {
                        t6 = "1=2 ";
                        var t7 = subGS.IndexOf("]包含(");

                        // Example: for #[消费次数]包含(1,2)# (length 15) the marker starts at 6. tempKey
                        // is Substring(1,6) = [消费次数], and the list is Substring(10, 15-11-1) =
                        // 1,2, which skips the four marker characters and the closing )#.
                        tempKey = subGS.Substring(1, t7);
                        t5 = subGS.Substring(t7 + 4, subGS.Length - (t7 + 5) - 1);
                        var t8 = t5.Split(',');
                        for (int j = 0; j < t8.Length; j++)
                        {
                            if (j == 0)
                            {
                                t6 = " " + tempKey + KeyWord_EQUALS1 + t8[j];
                            }
                            else
                            {
                                t6 += " OR " + tempKey + KeyWord_EQUALS1 + t8[j];
                            }
                        }
                        // For the example this gives ( [消费次数] = 1 OR [消费次数] = 2 );
                        // GetReplaceKeyWord later turns the = and OR into == and ||.
                        temp0.Add("( " + t6 + " )");
                    }
                    else if (subGS.IndexOf("]不包含(") >= 0)
                    {
                        var t7 = subGS.IndexOf("]不包含(");
                        tempKey = subGS.Substring(1, t7);
                        // The marker ]不包含( is five characters long, so the list starts at t7+5 and
                        // the trailing )# is dropped; the OR chain is then negated with !.
                        t5 = subGS.Substring(t7 + 3 + 2, subGS.Length - (t7 + 5) - 2);
                        var t8 = t5.Split(',');
                        for (int j = 0; j < t8.Length; j++)
                        {
                            if (j == 0)
                            {
                                t6 = " " + tempKey + KeyWord_EQUALS1 + t8[j];
                            }
                            else
                            {
                                t6 += " OR " + tempKey + KeyWord_EQUALS1 + t8[j];
                            }
                        }
                        temp0.Add("!( " + t6 + " )");
                    }
                    else
                    {
                        // Spans with neither marker are kept verbatim, '#' marks included.
                        temp0.Add(subGS);
                    }
                    #endregion
                }

                for (int i = 1; i <= temp0.Count; i++)
                {
                    t1 = Indexs[i * 2 - 2];
                    t2 = Indexs[i * 2 - 1];
                    t3 = t2 - t1 + 1;
                    // String.Replace swaps every occurrence of the span text, so identical spans
                    // elsewhere are rewritten in the same pass.
                    gongshi = gongshi.Replace(TempValues[i - 1], temp0[i - 1]);
                }
            }
        }

        /// <summary>
        /// 将逻辑关键字替换成可执行的关键字
        /// </summary>
        /// <param name="gongshi">公式字符串</param>
        /// <returns></returns>
        private static string GetReplaceKeyWord(string gongshi)
        {
            // The order matters: !=, >= and <= are first parked as bracket tokens, because a later
            // step turns every bare '=' into ' == ' and would split them. Only afterwards are the
            // bracket tokens turned back into real operators. Example: a >= 3 becomes a [大于等于] 3,
            // then a  >=  3.
            var checkCode = gongshi;

            #region

            checkCode = GetReplaceKeyWord(checkCode, KeyWord_IF, KeyWord_IF_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_ELSE, KeyWord_ELSE_Result);


            //下面分别替换等于、不等于、大于、小于、大于等于、小于等于、ELSE IF
            checkCode = GetReplaceKeyWord(checkCode, " != ", KeyWord_NOEQUALS);
            #region 三个字符
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_DYUDYU_Result, KeyWord_DYUDYU);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_XYUDYU_Result, KeyWord_XYUDYU);
            #endregion

            #region 两个字符
            // Trimmed to '=', so every remaining '=' becomes ' == ', including those in the
            // expansions made by ReplaceInAndNotIn.
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_EQUALS1, KeyWord_EQUALS_Result);

            // IF and ELSE are matched as trimmed, case-sensitive substrings, so they are rewritten
            // wherever those capitals occur.
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_IF1, KeyWord_IF_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_ELSE1, KeyWord_ELSE_Result);

            checkCode = GetReplaceKeyWord(checkCode, KeyWord_ELSEIF, KeyWord_ELSEIF_Result);

            #endregion
            #region 一个字符
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_AND, KeyWord_AND_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_OR, KeyWord_OR_Result);

            // These match plain case-sensitive substrings, so 'and', 'or', 'AND' and 'OR' are
            // rewritten wherever they occur, even inside longer words.
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_AND1, KeyWord_AND_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_OR1, KeyWord_OR_Result);

            checkCode = GetReplaceKeyWord(checkCode, KeyWord_AND2, KeyWord_AND_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_OR2, KeyWord_OR_Result);

            // The bracket comparison tokens, including the ones parked above, are converted after
            // the '=' step, so their output is not rewritten again.
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_EQUALS, KeyWord_EQUALS_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_NOEQUALS, KeyWord_NOEQUALS_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_DAYU, KeyWord_DAYU_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_XIAOYU, KeyWord_XIAOYU_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_DYUDYU, KeyWord_DYUDYU_Result);
            checkCode = GetReplaceKeyWord(checkCode, KeyWord_XYUDYU, KeyWord_XYUDYU_Result);
            #endregion
            #endregion 

            return checkCode;
        }

        /// <summary>
        /// 替换关键字
        /// </summary>
        /// <param name="gongshi">原文本</param>
        /// <param name="strKeyWord">要替换的关键字</param>
        /// <param name="replaceWord">要替换的字符</param>
        /// <returns></returns>
        private static string GetReplaceKeyWord(string gongshi, string strKeyWord, string replaceWord)
        {
            // Matches on the trimmed keyword, so the spaces around a constant need not appear in
            // the formula; the replacement keeps its own spaces, which is why the output is
            // padded.
            string s1;
            do
            {
                s1 = gongshi.Replace(strKeyWord.Trim(), replaceWord);
            } while (s1.IndexOf(strKeyWord) > 0);

            return s1;
        }

        #region 替换公式里的字段名为指定的值
        /// <summary>
        /// 替换公式里的字段名为指定的值
        /// </summary>
        /// <param name="xfCount">传入指定的值</param>
        /// <param name="strNewGS">修改后的公式</param>
        private static void ReplaceFieldNameInGS(int xfCount, ref string strNewGS)
        {
            // Every [消费次数] becomes the decimal text of xfCount, e.g. 3. By this point the
            // operators have already been rewritten.
            strNewGS = GetReplaceKeyWord(strNewGS, KeyWord_Count, xfCount.ToString());
        }
        #endregion

        /// <summary>
        /// 通过字段名获取相应实体的值
        /// </summary>
        /// <param name="FieldName">字段名</param>
        /// <param name="obj">一个实体对象</param>
        /// <returns>返回字段相应的值(如果为空则返回null)</returns>
        public static string GetModelValue(string FieldName, object obj)
        {
            try
            {
                // An unknown name makes GetProperty return null and the chained GetValue throw, so
                // unknown names, a null obj and getter failures all end in the catch and yield
                // null; an empty string value is also mapped to null.
                Type Ts = obj.GetType();
                object o = Ts.GetProperty(FieldName).GetValue(obj, null);
                string str = Convert.ToString(o);
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                return str;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 设置modeo中属性为FieldName的值为FieldValue
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="FieldValue"></param>
        /// <param name="obj"></param>
        public static void SetModelValue(string FieldName, string FieldValue, object obj)
        {
            try
            {
                // Sets every writable public property whose name matches exactly, passing the
                // string as is. If that fails it tries an empty string instead; for a non-string
                // property that second attempt throws too and leaves the method through the outer
                // rethrow.
                foreach (var item in obj.GetType().GetProperties())
                {
                    if (item.CanWrite && item.Name == FieldName)
                    {
                        try
                        {
                            item.SetValue(obj, FieldValue, null);
                        }
                        catch
                        {
                            item.SetValue(obj, "", null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
