/*
 * Renders the order in one print job as a receipt or kitchen ticket bitmap, then either saves it
 * as a picture or sends it to a printer in horizontal strips. Print takes the job dictionary
 * stored at construction and fetches the order from the API when the job has none. It keeps only
 * the meals whose printing-scheme ids include this scheme's id and chooses how those meals are
 * split across tickets. drawImage, the overload taking a Printer, lays out each enabled section
 * from top to bottom on one tall canvas, advancing a running y position by the heights that the
 * text, line and picture helpers return. The get* helpers read loosely typed JSON values from
 * dictionaries and fall back to zero, an empty value or a default instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Printing;
using System.Net;
using System.IO;
using System.Windows.Forms;
using Lostinet.JSON;
using Lostinet;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Front.utils.entity;
using Front.utils;
namespace Front.print
{
    /// <summary>
    /// 订单打印任务包括打印配置
    /// </summary>
    public class PrintTaskJob
    {
        /// <summary>
        /// Job dictionary for one order and one printing scheme. Print reads orderId, printInfo and
        /// orderInfo from it, writes a fetched orderInfo back under the same key, and rewrites each
        /// meal's mealPrintingSchemeIds in place, so a later Print on this instance reuses both the
        /// order and the parsed id arrays.
        /// </summary>
        private Dictionary<string, object> _printJob;
        /// <summary>
        /// Shared serializer. Print uses it to parse scheme id lists that arrive as JSON text, and
        /// in print modes 2 and 4 it deep copies a meal by serializing it and parsing the result,
        /// so each portion gets its own dictionaries.
        /// </summary>
        private Lostinet.JSON.Serialization.JavaScriptSerializer jsonSerial = new Lostinet.JSON.Serialization.JavaScriptSerializer();
        /// <summary>
        /// Settings file beside the executable. drawImage reads PRINTER/TOIMAGE from it to choose
        /// between saving a picture and printing, and PRINTER/BLOCK_SIZE for the strip height sent
        /// per call.
        /// </summary>
        private LoginDataHost.IniFile _iniFile = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        /// <summary>
        /// Used only when the job arrives without an orderInfo entry.
        /// </summary>
        private Front.utils.ApiService apiService = new Front.utils.ApiService();
        /// <summary>
        /// The dictionary is kept by reference, so the fetched order and the normalized scheme ids
        /// that Print writes are visible to whoever built the job.
        /// </summary>
        public PrintTaskJob(Dictionary<string, object> job)
        {
            // No validation happens here; a job lacking printInfo or orderId only shows up when
            // Print reads empty values from it.
            _printJob = job;
        }
         
        /// <summary>
        /// 打印机打印
        /// </summary>
        /// <param name="merchantId">商户ID</param>
        /// <param name="printer">打印机对象</param>
        /// <param name="score">打印序号，小于0时为更新单</param>
        public void Print(long merchantId, Printer printer, long score)
        {
            // getInt64 turns a missing or unconvertible orderId into 0, and that 0 is then passed
            // to the API and shown in the error messages below.
            long orderId = getInt64(_printJob, "orderId");
            //printInfo是打印配置信息
            Dictionary<string, object> printInfo = this.getDict(this._printJob, "printInfo");
            Dictionary<string, object> orderInfo = null;
            //订单结构不存在
            if (!this._printJob.ContainsKey("orderInfo"))
            {
                // The fetched order is stored back into the job so that a repeated Print call does
                // not fetch it again. A null result is stored too; on a later call getDict turns
                // it into an empty dictionary, so that call fails at the meal-list check rather
                // than the null check.
                orderInfo = this.apiService.getOrderInfo(merchantId, orderId);
                this._printJob["orderInfo"] = orderInfo;
            }
            else
            {
                // getDict returns a fresh empty dictionary when the stored value is not a
                // dictionary, so this branch never yields null.
                orderInfo = this.getDict(this._printJob, "orderInfo");
            }
            // Only a null returned by the API reaches this throw.
            if (orderInfo == null)
            {
                throw new Exception("订单ID:" + orderId + "的orderInfo结构不存在");
            }

            //订单菜品列表
            ArrayList list = new ArrayList();
            // getObjectList yields an empty array when the key is missing or holds something other
            // than an object array, so an absent list and an empty list both end in the exception
            // below.
            object[] orderMeals = this.getObjectList(orderInfo, "orderMealInfoVOList");
            if (orderMeals.Length < 1)
            {
                throw new Exception("订单的菜品信息不存在:" + orderId);
            }
            foreach (object orderMeal in orderMeals)
            {
                // Every entry must be a dictionary; anything else aborts the whole job, with the
                // offending entry serialized into the message.
                Dictionary<string, object> mealInfo = orderMeal as Dictionary<string, object>;
                if (mealInfo == null)
                {
                    throw new Exception("订单菜品信息结构不正确:" + orderId + "===>" + jsonSerial.Serialize(orderMeal));
                }

                //只保留属于当前打印方案的菜品
                if (mealInfo.ContainsKey("mealPrintingSchemeIds"))
                {
                    // Scheme ids may come as JSON text such as "[3,5]". They are parsed and
                    // written back into the meal, so the type check below and any later call see
                    // an object array. Meals without this key are never added to the list.
                    if (mealInfo["mealPrintingSchemeIds"].GetType() == typeof(string))
                    {
                        mealInfo["mealPrintingSchemeIds"] = this.jsonSerial.DeserializeObject(this.getString(mealInfo, "mealPrintingSchemeIds"));
                    }
                    // After parsing, any shape other than an object array aborts the job, for
                    // example text that parses to a single number.
                    if (mealInfo["mealPrintingSchemeIds"].GetType() != typeof(object[]))
                    {
                        throw new Exception("订单菜品中打印方案字段结构不正确:" + orderId);
                    }

                    // Equals on boxed values also compares their runtime types, so the meal's ids
                    // and printInfo["id"] must deserialize to the same numeric type to match. When
                    // a meal has any id and printInfo has no "id" key, the dictionary indexer
                    // throws.
                    if (Array.Exists<object>(this.getObjectList(mealInfo, "mealPrintingSchemeIds"), item => item.Equals(printInfo["id"])))
                    {
                        // The job's own meal object is kept rather than a copy. Modes 1 and 3 draw
                        // these dictionaries directly, while modes 2 and 4 draw copies made from
                        // them.
                        list.Add(orderMeal);
                    }
                }

            }
            //没有菜品
            if (list.Count <= 0)
            {
                // When no meal matches, nothing is drawn, saved or printed for this scheme, and no
                // error is raised.
                return;
            }
            // Defaults used when printInfo has no extendJson dictionary: one copy, and mode 1,
            // which puts all meals on one ticket.
            Dictionary<string, object> config = null;
            int copies = 1;
            int nPrintMode = 1;
            //配置的打印方式
            if (this.getObject(printInfo, "extendJson") is Dictionary<string, object>)
            {
                //配置
                config = this.getDict(printInfo, "extendJson");
                // copies is read from copies.value. A copies dictionary without a usable value
                // yields 0, and drawImage's copy loop then sends nothing to the printer, although
                // it still sounds the beeper.
                if (this.getObject(config, "copies") is Dictionary<string, object>)
                {
                    copies = this.getInt32(getDict(config, "copies"), "value");
                }
            }
            //打印方式配置项
            if (config != null)
            {
                // Without printMethod, the mode comes from two flags. Traced: singlePrint alone
                // sets 3 and is then reset to 1, onePortion alone gives 4, both together give 4,
                // and neither leaves 1.
                if (!config.ContainsKey("printMethod"))
                {
                    bool onceSinglePrint = false;
                    bool onceOnePortion = false;
                    if (this.getBool(config, "singlePrint"))
                    {
                        nPrintMode = 3;
                        onceSinglePrint = true;
                    }
                    if (this.getBool(config, "onePortion"))
                    {
                        nPrintMode = 4;
                        onceOnePortion = true;
                    }
                    if (onceSinglePrint && !onceOnePortion)
                    {
                        nPrintMode = 1;
                    }
                }
                else
                {
                    // An explicit printMethod takes precedence over the flags. Kitchen printing
                    // recognizes values 1 to 4 and returns without drawing for any other value.
                    nPrintMode = this.getInt32(config, "printMethod");
                }
            }
            //厨房打印
            if (this.getString(printInfo, "type") == "2")
            {
                // Kitchen tickets (type "2") follow the print mode. list2 holds the meals for the
                // ticket currently being drawn, and PrintIndex numbers the tickets so that each
                // saved picture name is distinct.
                ArrayList list2 = new ArrayList();
                int PrintIndex = 0;
                // Modes: 1 draws every matching meal on one ticket, 2 draws one ticket with every
                // meal split into single portions, 3 draws one ticket per meal, and 4 draws one
                // ticket per single portion.
                switch (nPrintMode)
                {
                    case 1:
                        // There is only one ticket, so the index name is just the score.
                        drawImage(printer, list, copies, printInfo, orderInfo, score, score.ToString());
                        return;
                    case 2:
                        foreach (Dictionary<string, object> meal in list)
                        {
                            // A quantity that is missing or 0 gives no iterations, so that meal
                            // drops out of the ticket entirely.
                            int quantity = this.getInt32(meal, "quantity");
                            for (int i = 0; i < quantity; i++)
                            {
                                // Serializing and then parsing yields an independent copy. The
                                // quantity and amount changes below must not touch the original
                                // meal, or each following portion would divide already divided
                                // values.
                                Dictionary<string, object> portion = this.jsonSerial.DeserializeObject(this.jsonSerial.Serialize(meal)) as Dictionary<string, object>;
                                portion["quantity"] = 1;
                                // Amounts are split evenly in decimal. A quantity of 3 with
                                // totalAmount 900 gives 300 per portion; 100 over 3 gives a
                                // repeating fraction that the later "0.00" format rounds.
                                portion["totalAmount"] = this.getDecimal(portion, "totalAmount") / quantity;
                                foreach (Dictionary<string, object> modifier in this.getObjectList(portion, "orderModifierInfoVOList"))
                                {
                                    // Modifier quantities and totals are divided by the meal
                                    // quantity. A meal of 3 with a modifier quantity of 3 and a
                                    // modifier total of 150 gives each portion one modifier
                                    // costing 50.
                                    modifier["quantity"] = this.getDecimal(modifier, "quantity") / quantity;
                                    modifier["totalAmount"] = this.getDecimal(modifier, "totalAmount") / quantity;
                                }
                                list2.Add(portion);
                            }
                        }
                        // All single portions go onto one ticket named after the score.
                        drawImage(printer, list2, copies, printInfo, orderInfo, score, score.ToString());
                        return;
                    case 3:
                        foreach (Dictionary<string, object> meal in list)
                        {
                            // Ticket names become "score-1", "score-2" and so on, in the order the
                            // meals were matched.
                            PrintIndex++;
                            // list2 is reused across iterations; clearing it keeps each ticket to
                            // the one meal added next.
                            list2.Clear();
                            list2.Add(meal);
                            drawImage(printer, list2, copies, printInfo, orderInfo, score, score.ToString() + "-" + PrintIndex.ToString());
                        }
                        break;
                    case 4:
                        // The counter runs across all portions of all meals: a meal of 2 followed
                        // by a meal of 1 gives "score-1", "score-2" and "score-3".
                        PrintIndex = 0;
                        foreach (Dictionary<string, object> meal in list)
                        {
                            int quantity = this.getInt32(meal, "quantity");
                            for (int i = 0; i < quantity; i++)
                            {
                                // Same per-portion copy and division as mode 2, except that each
                                // portion is drawn right away on its own ticket.
                                Dictionary<string, object> portion = this.jsonSerial.DeserializeObject(this.jsonSerial.Serialize(meal)) as Dictionary<string, object>;
                                portion["quantity"] = 1;
                                portion["totalAmount"] = this.getDecimal(portion, "totalAmount") / quantity;
                                foreach (Dictionary<string, object> modifier in this.getObjectList(portion, "orderModifierInfoVOList"))
                                {
                                    modifier["quantity"] = this.getDecimal(modifier, "quantity") / quantity;
                                    modifier["totalAmount"] = this.getDecimal(modifier, "totalAmount") / quantity;
                                }
                                PrintIndex++;
                                list2.Clear();
                                list2.Add(portion);
                                drawImage(printer, list2, copies, printInfo, orderInfo, score, score.ToString() + "-" + PrintIndex.ToString());
                            }
                        }
                        break;
                    default:
                        // Unknown modes draw nothing.
                        return;
                }
            }
            else if (this.getString(printInfo, "type") != "3")
            {
                // Types other than "2" and "3" ignore the print mode and draw all matching meals
                // on one ticket; type "3" draws nothing.
                drawImage(printer, list, copies, printInfo, orderInfo, score, score.ToString());
            }
        }
        /// <summary>
        /// 打印方式
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="mealList"></param>
        /// <param name="copies"></param>
        /// <param name="printInfo"></param>
        /// <param name="orderInfo"></param>
        /// <param name="score"></param>
        /// <param name="PrintIndexName"></param>
        private void drawImage(Printer printer, ArrayList mealList, int copies, Dictionary<string, object> printInfo, Dictionary<string, object> orderInfo, long score, string PrintIndexName)
        {
            //划线用的笔
            using Pen pen = new Pen(Color.Black, 1);
            //全局默认字体
            using Font myDefaultFont = new Font("Arial", 12);
            //全局默认颜色
            using Brush myDefaultBrush = new SolidBrush(Color.Black);
            //打印宽度
            int mPrintImageWidth = 200;
            //定义分辨率
            float mResolution = 101.6f;
            //打印纸宽度72-101.6
            int mPaperWidth = 288;//72mm到80mm实际宽度80mm
            //打印流程一般使用ESC命令，但是基本上所有的厂家都支持了从0坐标直接打印需求。也有的一直没有支持ESC命令。整体算法保持打印位置不变就行。
            //注意减出切刀的距离
            //打印纸长度
            int mPaperLength = 1024 * 15;
            /////////重新设置打印
            int scale = mPrintImageWidth / 100;
            // Integer division truncates, so a print width under 100 would give 0 and an empty
            // bitmap; this floor keeps the scale at least 1. With the configured width of 200 the
            // scale is 2.
            if (scale < 1)
            {
                scale = 1;
            }
            // scale is 200 / 100 = 2, so the canvas is 576 x 30720 pixels at 203.2 dpi (Mono's
            // GDI+ draws on no bitmap side longer than 32767 pixels). The
            // height is only an upper bound. Everything in the ticket has to fit inside it, and
            // later only the part down to iPositionY + 80 is used.
            using Bitmap drawImage = new Bitmap(mPaperWidth * scale, mPaperLength * scale);
            // The bitmap's resolution decides how Graphics converts point sizes to pixels. Here a
            // 12 pt font becomes about 12 / 72 × 203.2 ≈ 34 pixels tall, so fonts grow together
            // with the canvas width.
            drawImage.SetResolution(mResolution * scale, mResolution * scale);
            //获取画布
            using Graphics drawingPane = Graphics.FromImage(drawImage);
            // All positions here are in device pixels of the bitmap. iPositionY is the running
            // vertical position, and each block adds its height plus a gap of 2.
            drawingPane.PageUnit = GraphicsUnit.Display;
            //画布白底
            drawingPane.Clear(Color.White);
            int iPositionY = 0;
            /// <summary>
            /// 订单默认语言设置  用于判断中英文切换的字体大小
            /// </summary>
            Dictionary<string, object> ticketConfig = this.getDict(printInfo, "ticketConfig");
            /// <summary>
            /// 语言相关提取
            /// </summary>
            object[] languageIds = this.getObjectList(printInfo, "languageIds");
            // Both arrays are sized by the configured ids. Ids without an entry in
            // languageCodeByIdMap are skipped, and both arrays are then cut to the languageCount
            // filled slots.
            languageEntity[] languageCodes = new languageEntity[languageIds.Length];
            String[] languageCodeList = new String[languageIds.Length];
            // Keys are language ids in string form; values are language codes.
            Dictionary<string, object> languageCodeByIdMap = this.getDict(printInfo, "languageCodeByIdMap");
            // defaultLanguageId and defaultLanguageCode come from the first configured id that has
            // a code. enLang and zhLang hold the ids whose codes are "en" and "zh-hans" and stay 0
            // when absent. They are later used to build the size_1_<id> and size_2_<id> keys for
            // the expense labels.
            int defaultLanguageId = 0;
            string defaultLanguageCode = "";
            int enLang = 0;
            int zhLang = 0;
            int languageCount = 0;
            //配置文件中的LanguageIds转换成实际的code
            foreach (object tmpLanguageId in languageIds)
            {
                if (languageCodeByIdMap.ContainsKey(tmpLanguageId.ToString()))
                {
                    // Codes are normalized, so that for example "zh_Hans " becomes "zh-hans" and
                    // matches the comparisons below.
                    string tmpLanguageCode = languageCodeByIdMap[tmpLanguageId.ToString()].ToString().Replace("_", "-").Trim().ToLower();
                    languageCodes[languageCount] = new languageEntity(tmpLanguageCode, Convert.ToInt32(tmpLanguageId));
                    // 0 means no default has been chosen yet, so if the first mapped id is itself
                    // 0, the next mapped id becomes the default.
                    if (defaultLanguageId == 0)
                    {
                        defaultLanguageId = Convert.ToInt32(tmpLanguageId);
                        defaultLanguageCode = tmpLanguageCode;
                    }
                    // If several ids map to the same code, the last one wins for enLang and
                    // zhLang, while the default stays with the first.
                    if (tmpLanguageCode == "en")
                    {
                        enLang = Convert.ToInt32(tmpLanguageId);
                    }
                    else if (tmpLanguageCode == "zh-hans")
                    {
                        zhLang = Convert.ToInt32(tmpLanguageId);
                    }
                    languageCodeList[languageCount] = tmpLanguageCode;
                    languageCount++;
                }
            }
            // Shrinks both arrays to the filled count: ids [1, 2, 9] with 9 unmapped leave two
            // entries in each.
            Array.Resize(ref languageCodes, languageCount);
            Array.Resize(ref languageCodeList, languageCount);
            //费用字典
            Dictionary<string, string> zhTaxNames = new Dictionary<string, string>();
            // Used only for taxes that have no displayName and are not marked isDiy, looked up by
            // nameKey in the default language. An unknown nameKey gives an empty name before the
            // rate is appended.
            zhTaxNames.Add("salesTax", "消费税");
            zhTaxNames.Add("alcoholTax", "酒水税");
            zhTaxNames.Add("environmentalTax", "环保税");
            zhTaxNames.Add("wineTax", "红酒税");
            zhTaxNames.Add("taxExempt", "免税");


            Dictionary<string, string> enTaxNames = new Dictionary<string, string>();
            enTaxNames.Add("salesTax", "Sales Tax");
            enTaxNames.Add("alcoholTax", "Alcohol Tax");
            enTaxNames.Add("environmentalTax", "Environmental Tax");
            enTaxNames.Add("wineTax", "Wine Tax");
            enTaxNames.Add("taxExempt", "Tax-exempt");
            //支付状态字典
            Dictionary<string, statusEntity> payStatusDic = new Dictionary<string, statusEntity>();
            // Keyed by the payStatus code as text and matched against getString(orderInfo,
            // "payStatus"). Only the Zh and En texts are read below.
            payStatusDic.Add("1", new statusEntity("notPaid", "未支付", "Unpaid", 1, true));
            payStatusDic.Add("2", new statusEntity("paid", "已支付", "Paid", 2, true));
            payStatusDic.Add("3", new statusEntity("Refunding", "退款中", "Refunding", 3, true));
            payStatusDic.Add("4", new statusEntity("partialRefund", "部分退款", "Partially Refunded", 4, true));
            payStatusDic.Add("5", new statusEntity("fullRefund", "全部退款", "Full refund", 5, true));
            payStatusDic.Add("6", new statusEntity("refundFailed", "退款失败", "Refund failed", 6, true));
            //支付方式字典
            Dictionary<string, statusEntity> payTypeDic = new Dictionary<string, statusEntity>();
            // Keyed by the payType code as text; a code missing here prints only the "Payment
            // Method" label.
            payTypeDic.Add("1", new statusEntity("inStorePayment", "店内支付", "In-store payment", 1, true));
            payTypeDic.Add("2", new statusEntity("cardPointPayment", "网络支付", "InOnline Payment", 1, true));
            payTypeDic.Add("6", new statusEntity("applePay", "Apple Pay", "Apple Pay", 1, true));
            //订单类型
            Dictionary<string, statusEntity> orderTypeDic = new Dictionary<string, statusEntity>();
            // Order type names. They are used for third-party orders in the channel line of the
            // order section and in the kitchen footer.
            orderTypeDic.Add("1", new statusEntity("", "堂食", "Dine in", 1, true));
            orderTypeDic.Add("2", new statusEntity("", "外卖", "Delivery", 2, true));
            orderTypeDic.Add("3", new statusEntity("", "自提", "Pick up", 3, true));
            orderTypeDic.Add("4", new statusEntity("", "车道自提", "Curbside", 4, true));
            //end 
            //订单渠道
            string PrintOrderChannelName = "";
            // The list keeps channel names in configured language order for the joined string. The
            // map drops duplicates and remembers which language id each name came from, so the
            // right font size can be picked.
            ArrayList PrintOrderChannelNameList = new ArrayList();
            Dictionary<string, int> PrintOrderChannelNameLanguageMap = new Dictionary<string, int>();
            Dictionary<string, object> orderChannelLanguages = this.getDict(orderInfo, "orderChannelLanguages");
            Dictionary<string, object> dingStyleDesById = this.getDict(orderInfo, "dingStyleDesById");
            foreach (languageEntity tmpLanguageCode in languageCodes)
            {
                int languageId = tmpLanguageCode.LanguageId;
                string languageIdDesc = "";
                // Each language first looks for a channel description under its own id. Otherwise
                // it falls back to dingStyleDesById under the default language code (a code, not
                // an id) and records the default id, so several languages without their own text
                // collapse into one entry.
                if (orderChannelLanguages.ContainsKey(languageId.ToString()))
                {
                    languageIdDesc = getString(orderChannelLanguages, languageId.ToString());
                }
                else if (dingStyleDesById.ContainsKey(defaultLanguageCode))
                {
                    languageIdDesc = getString(dingStyleDesById, defaultLanguageCode);
                    languageId = defaultLanguageId;
                }
                // Empty texts are skipped and repeated texts kept once, so a channel name that is
                // the same in two languages prints once.
                if (!string.IsNullOrEmpty(languageIdDesc) && !PrintOrderChannelNameLanguageMap.ContainsKey(languageIdDesc))
                {
                    PrintOrderChannelNameLanguageMap.Add(languageIdDesc, languageId);
                    PrintOrderChannelNameList.Add(languageIdDesc);
                }
            }
            foreach (string tmpPrintOrderChannelName in PrintOrderChannelNameList)
            {
                // Joined with single spaces and then trimmed, so names "A" and "B" give "A B".
                PrintOrderChannelName += tmpPrintOrderChannelName + " ";
            }
            PrintOrderChannelName = PrintOrderChannelName.Trim();
            //end
            #region ==================三方平台的名称==================
            //三方平台名称
            string thirdChannelName = this.getString(orderInfo, "thirdChannelName");
            // A non-empty thirdChannelName marks an order from an outside platform. This changes
            // the channel text, several expense lines and the pay section below.
            bool isThirdChannel = thirdChannelName.Length > 0;
            if (isThirdChannel)
            {
                // For such orders the order-type column shows only the platform name, sized for
                // the default language. PrintOrderChannelName itself is left unchanged.
                PrintOrderChannelNameLanguageMap.Clear();
                PrintOrderChannelNameLanguageMap.Add(thirdChannelName, defaultLanguageId);
            }
            #endregion
            /*************打印内容开始**************/
            #region==================订单更新开始==================
            if (this.getBool(orderInfo, "secondSuccessPrintingEnable") || score < 0)
            {
                // The update banner appears when the order sets secondSuccessPrintingEnable or
                // when Print received a negative score. It prints in Chinese only when the default
                // language is zh-hans.
                if (defaultLanguageCode == "zh-hans")
                {
                    iPositionY += drawAndReturnHeight(drawingPane, "更新", myDefaultFont, myDefaultBrush, 0, iPositionY, 0);
                }
                else
                {
                    iPositionY += drawAndReturnHeight(drawingPane, "Update", myDefaultFont, myDefaultBrush, 0, iPositionY, 0);
                }
                // A larger gap than the usual 2 sets the banner apart.
                iPositionY += 5;
            }
            #endregion
            #region ==================商家信息开始==================
            // All merchant lines come from UserConfig.selectMerchantEntity, not from the order;
            // the ticket config only switches them on and sets their sizes.
            Dictionary<string, object> merchantInfo = this.getDict(ticketConfig, "merchant");
            if (this.getBool(merchantInfo, "showPart"))
            {
                if (this.getBool(merchantInfo, "logo"))
                {
                    // The logo is scaled to 220 pixels wide and centered. drawImage adds 0 when
                    // the URL is empty or loading fails, so the layout simply closes up.
                    iPositionY += this.drawImage(drawingPane, UserConfig.selectMerchantEntity.logo, iPositionY, drawImage.Width, 220);
                }
                //商家名字
                if (this.getBool(merchantInfo, "name"))
                {
                    // Config sizes are halved into points, so the fallback of 20 becomes a 10 pt
                    // font. The same halving applies to every size_* value in this method.
                    Font tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(merchantInfo, "size_2_0", 20) / 2);
                    // Passing the full canvas width with "center" lets long names wrap within the
                    // paper width, and the measured wrapped height is what advances the position.
                    iPositionY += drawAndReturnHeight(drawingPane, UserConfig.selectMerchantEntity.merchantName, tmpFont, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                //商家地址
                if (this.getBool(merchantInfo, "address"))
                {
                    // Address and mobile share size_1_0, the smaller line size, while the name
                    // uses size_2_0.
                    Font tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(merchantInfo, "size_1_0", 20) / 2);
                    iPositionY += drawAndReturnHeight(drawingPane, UserConfig.selectMerchantEntity.address, tmpFont, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                //商家联系电话
                if (this.getBool(merchantInfo, "mobile"))
                {
                    Font tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(merchantInfo, "size_1_0", 20) / 2);
                    iPositionY += drawAndReturnHeight(drawingPane, UserConfig.selectMerchantEntity.concatMobile, tmpFont, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                    //线
                    iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                    iPositionY += 2;
                }
            }
            #endregion
            #region==================订单信息开始==================
            Dictionary<string, object> orderPartInfo = this.getDict(ticketConfig, "order");
            if (this.getBool(orderPartInfo, "showPart"))
            {
                // The first row holds the order sort, ticket number and order type side by side at
                // the same y. This variable keeps the tallest of them, so the next row starts
                // below all three.
                int iOrderSnMaxHeight = 0;
                if (this.getBool(orderPartInfo, "orderSort"))
                {
                    Font tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(orderPartInfo, "size_2_0", 20) / 2);
                    // "#" plus orderSort is drawn left-aligned across the full width, so it sits
                    // at the left edge.
                    iOrderSnMaxHeight = drawAndReturnHeight(drawingPane, "#" + this.getString(orderInfo, "orderSort"), tmpFont, myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                    iOrderSnMaxHeight += 2;
                }
                if (this.getBool(orderPartInfo, "ticketNum"))
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(orderPartInfo, "size_2_0", 20) / 2);
                    // The ticket number starts 160 pixels in and may use the rest of the width.
                    int iTicketMaxHeight = drawAndReturnHeight(drawingPane, this.getString(orderInfo, "ticketNum"), font, myDefaultBrush, 160, iPositionY, drawImage.Width - 160, "left");
                    iTicketMaxHeight += 2;
                    if (iTicketMaxHeight > iOrderSnMaxHeight)
                    {
                        iOrderSnMaxHeight = iTicketMaxHeight;
                    }
                }
                if (this.getBool(orderPartInfo, "orderType"))
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(orderPartInfo, "size_2_0", 20) / 2);
                    // Order-type names stack down the right third of the canvas. On the 576-pixel
                    // canvas that column starts at x 384 and is 192 wide. expenseMaxHeight sums
                    // the stacked heights.
                    int expenseMaxHeight = 0;
                    foreach (string tmpPrintOrderChannelName in PrintOrderChannelNameLanguageMap.Keys)
                    {
                        int languageId = PrintOrderChannelNameLanguageMap[tmpPrintOrderChannelName];
                        // Each name gets its own font: a clone of the section's size_2_0 font,
                        // replaced by size_2_<languageId> when the config has that key.
                        Font tmpFont = (Font)font.Clone();
                        if (orderPartInfo.ContainsKey("size_2_" + languageId.ToString()))
                        {
                            tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(orderPartInfo, "size_2_" + languageId.ToString(), 20) / 2);
                        }
                        expenseMaxHeight += drawAndReturnHeight(drawingPane, tmpPrintOrderChannelName, tmpFont, myDefaultBrush, drawImage.Width - (drawImage.Width / 3), iPositionY + expenseMaxHeight, drawImage.Width / 3, "left");
                        expenseMaxHeight += 2;
                    }
                    if (expenseMaxHeight > iOrderSnMaxHeight)
                    {
                        iOrderSnMaxHeight = expenseMaxHeight;
                    }
                }
                // Advances by the tallest of the row's three items.
                iPositionY += iOrderSnMaxHeight;
                //end
                //new line
                iOrderSnMaxHeight = 0;
                if (this.getBool(orderPartInfo, "channel"))
                {
                    // The channel text size comes from size_1_<default id>; getSingle falls back
                    // to 20, which is 10 pt, when the key is absent.
                    float channelFontSize = 20f;
                    try
                    {
                        channelFontSize = getSingle(orderPartInfo, "size_1_" + defaultLanguageId.ToString(), 20);
                    }
                    catch { };
                    Font font = new Font(myDefaultFont.FontFamily.Name, channelFontSize / 2);
                    // Orders from the platform itself show a generic online label. Third-party
                    // orders show the order type from orderTypeDic instead, or keep the generic
                    // label when the type is unknown.
                    string channelText = defaultLanguageCode == "zh-hans" ? "在线点餐" : "Online";
                    if (isThirdChannel)
                    {
                        int orderTypeId = getInt32(orderInfo, "orderType");
                        channelText = orderTypeDic.ContainsKey(orderTypeId.ToString()) ? (defaultLanguageCode == "zh-hans" ? orderTypeDic[orderTypeId.ToString()].Zh : orderTypeDic[orderTypeId.ToString()].En) : channelText;
                    }
                    iOrderSnMaxHeight = drawAndReturnHeight(drawingPane, channelText, font, myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                    iOrderSnMaxHeight += 2;
                }
                if (this.getBool(orderPartInfo, "createTime"))
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(orderPartInfo, "size_1_0", 20) / 2);
                    // createTime is in milliseconds and is divided by 1000 before formatting.
                    // Chinese AM/PM designators are replaced so the ticket always shows AM or PM.
                    // The time starts at x 160 when the channel text shares its row, and this
                    // assignment replaces the channel text's height as the row height.
                    iOrderSnMaxHeight = drawAndReturnHeight(drawingPane, Time.GetTime(Convert.ToString(getInt64(orderInfo, "createTime") / 1000)).ToString("MM/dd/yy hh:mm tt").Replace("上午", "AM").Replace("下午", "PM"), font, myDefaultBrush, this.getBool(orderPartInfo, "channel") ? 160 : 0, iPositionY, drawImage.Width, "left");
                    iOrderSnMaxHeight += 2;
                }
                // The second row ends here, and a divider closes the order block.
                iPositionY += iOrderSnMaxHeight;
                iPositionY += this.drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
            }
            #endregion
            #region ==================取餐信息开始==================
            Dictionary<string, object> userInfo = this.getDict(ticketConfig, "user");
            /*
             * 是否预约订单 0代表非预约订单，1代表预约订单
             */
            if (this.getBool(userInfo, "showPart"))
            {
                //取餐时间
                if (this.getBool(userInfo, "mealPickupTime") && this.getString(orderInfo, "isAppointed") == "1")
                {
                    // The pickup time is printed only for appointed orders, marked by isAppointed
                    // "1".
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(userInfo, "size_1_0", 20) / 2);
                    iPositionY += drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? "顾客取餐时间" : "Customer PickUp TIme", font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                    font = new Font(myDefaultFont.FontFamily.Name, getSingle(userInfo, "size_2_0", 20) / 2);
                    // estimatesTime is in milliseconds and is converted and formatted the same way
                    // as createTime.
                    iPositionY += drawAndReturnHeight(drawingPane, Time.GetTime(Convert.ToString(getInt64(orderInfo, "estimatesTime") / 1000)).ToString("MM/dd/yy hh:mm tt").Replace("上午", "AM").Replace("下午", "PM"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                //消费者
                if (this.getBool(userInfo, "userName"))
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(userInfo, "size_1_0", 20) / 2);
                    // The customer name prints centered, and wraps within the full width if it is
                    // long.
                    iPositionY += drawAndReturnHeight(drawingPane, this.getString(orderInfo, "username"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }

                //消费者联系电话
                if (this.getBool(userInfo, "mobile") && this.getString(orderInfo, "mobile").Length > 0)
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(userInfo, "size_1_0", 20) / 2);
                    string conTel = this.getString(orderInfo, "mobile");
                    // Each run of ten consecutive digits is regrouped as 3-3-4, so "1234567890"
                    // becomes "123-456-7890". Numbers without such a run print unchanged.
                    Regex r = new Regex(@"(\d{3})(\d{3})(\d{4})");
                    iPositionY += drawAndReturnHeight(drawingPane, r.Replace(conTel, @"$1-$2-$3"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                //消费者地址
                if (this.getBool(userInfo, "address") && this.getString(orderInfo, "address").Length > 0)
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(userInfo, "size_1_0", 20) / 2);
                    iPositionY += drawAndReturnHeight(drawingPane, this.getString(orderInfo, "address"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                // This divider closes the customer block whenever the block is shown, even if
                // every line inside it was switched off.
                iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
            }
            #endregion
            #region==================菜品信息开始==================
            // otherInfo is read only for the showMealPrice0 switch below.
            Dictionary<string, object> mealInfo = this.getDict(ticketConfig, "meal");
            Dictionary<string, object> otherInfo = this.getDict(ticketConfig, "other");
            if (this.getBool(mealInfo, "showPart"))
            {
                foreach (Dictionary<string, object> meal in mealList)
                {
                    if (meal == null)
                    {
                        continue;
                    }
                    //优化选项价格也要算进去
                    decimal mTotalAmount = this.getDecimal(meal, "totalAmount");
                    foreach (Dictionary<string, object> modifier in this.getObjectList(meal, "orderModifierInfoVOList"))
                    {
                        mTotalAmount += this.getDecimal(modifier, "totalAmount");
                    }
                    //菜品为0元的服务费服务员的配置控制
                    if (!(mTotalAmount == 0) || this.getBool(otherInfo, "showMealPrice0"))
                    {
                        // The price column shows the meal's own amount; modifier prices are
                        // printed on their own lines.
                        mTotalAmount = this.getDecimal(meal, "totalAmount");
                        // iMaxHeight grows as the meal's name, specification, note and modifier
                        // lines are stacked, and is added to iPositionY once the meal is done.
                        int iMaxHeight = 0;
                        // hasMealQTY moves names, specifications and modifiers 70 pixels to the
                        // right, clear of the quantity column.
                        bool hasMealQTY = false;
                        //菜品数量
                        if (this.getBool(mealInfo, "quantity") && this.getInt32(meal, "quantity") > 0)
                        {
                            Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_2_0", 20) / 2);
                            // The quantity is drawn as text at the left edge, level with the top
                            // of the meal's name.
                            int tmpHeight = drawAndReturnHeight(drawingPane, this.getString(meal, "quantity"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                            tmpHeight += 2;
                            if (tmpHeight > iMaxHeight)
                            {
                                iMaxHeight = tmpHeight;
                            }
                            hasMealQTY = true;
                        }
                        int mealMoneyWidth = 0;
                        if (this.getBool(mealInfo, "mealPrice"))
                        {
                            Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_2_0", 20) / 2);
                            // Amounts are in cents, so 1250 prints as "$12.50". The drawn width is
                            // kept so the name column can stop short of the price.
                            SizeF mealMoney = drawAndReturnSize(drawingPane, "$" + (mTotalAmount / 100).ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "right");
                            int tmpHeight = (int)mealMoney.Height + 2;
                            mealMoneyWidth = (int)mealMoney.Width;
                            if (tmpHeight > iMaxHeight)
                            {
                                iMaxHeight = tmpHeight;
                            }
                        }
                        if (this.getBool(mealInfo, "mealName"))
                        {
                            Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_2_0", 20) / 2);
                            ArrayList languageNameList = new ArrayList();
                            Dictionary<string, int> languageNameLanguageMap = new Dictionary<string, int>();
                            // foreach with an int loop variable casts each object taken from
                            // languageIds, so every id must be a boxed int here.
                            foreach (int languageId in languageIds)
                            {
                                // On kitchen tickets, a meal with a kitchen name uses kitchen
                                // names in every language; other meals, and all receipts, use the
                                // customer-facing names.
                                if (this.getString(printInfo, "type") == "2" && this.getString(meal, "mealKitchenName").Length > 0)
                                {
                                    //菜品----制作名
                                    // 后台用英文进行维护，这里切换语言后显示的名称不变
                                    Dictionary<string, object> mealKitchenNameLanguages = this.getDict(meal, "mealKitchenNameLanguages");
                                    String languageName = "";
                                    // A language with no entry, or an empty one, falls back to the
                                    // meal's single kitchen name.
                                    if (mealKitchenNameLanguages != null && mealKitchenNameLanguages.ContainsKey(languageId.ToString()))
                                    {
                                        languageName = this.getString(mealKitchenNameLanguages, languageId.ToString());
                                    }
                                    if (string.IsNullOrEmpty(languageName))
                                    {
                                        languageName = this.getString(meal, "mealKitchenName");
                                    }
                                    // The map keeps each distinct name once, together with the
                                    // first language that produced it.
                                    if (!string.IsNullOrEmpty(languageName) && !languageNameLanguageMap.ContainsKey(languageName))
                                    {
                                        languageNameLanguageMap.Add(languageName, languageId);
                                        languageNameList.Add(languageName);
                                    }
                                }
                                else
                                {
                                    Dictionary<string, object> mealNameLanguages = this.getDict(meal, "mealNameLanguages");
                                    String languageName = "";
                                    if (mealNameLanguages != null && mealNameLanguages.ContainsKey(languageId.ToString()))
                                    {
                                        languageName = this.getString(mealNameLanguages, languageId.ToString());
                                    }
                                    if (string.IsNullOrEmpty(languageName))
                                    {
                                        languageName = this.getString(meal, "mealName");
                                    }
                                    if (!string.IsNullOrEmpty(languageName) && !languageNameLanguageMap.ContainsKey(languageName))
                                    {
                                        languageNameLanguageMap.Add(languageName, languageId);
                                        languageNameList.Add(languageName);
                                    }
                                }
                            }
                            //去除重复数据, 打印时显示中英文是从languageId的配置顺序来决定的
                            languageNameList = ArrayListUtil.RemoveDuplicates(languageNameList);
                            int tmpMaxHeight = 0;
                            if (languageNameList.Count > 0)
                            {
                                foreach (string languageName in languageNameLanguageMap.Keys)
                                {
                                    int languageId = languageNameLanguageMap[languageName];
                                    // Each name gets its own font, replaced by size_2_<languageId>
                                    // when the config has that key.
                                    Font tmpFont = (Font)font.Clone();
                                    if (mealInfo.ContainsKey("size_2_" + languageId.ToString()))
                                    {
                                        tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_2_" + languageId.ToString(), 20) / 2);
                                    }
                                    // Names stack vertically. The column runs from the quantity
                                    // gutter to the left edge of the price.
                                    tmpMaxHeight += drawAndReturnHeight(drawingPane, languageName, tmpFont, myDefaultBrush, hasMealQTY ? 70 : 0, iPositionY + tmpMaxHeight, drawImage.Width - (hasMealQTY ? 70 : 0) - (this.getBool(mealInfo, "mealPrice") ? mealMoneyWidth : 0), "left");
                                    tmpMaxHeight += 2;
                                }
                            }
                            else
                            {
                                // With no usable names, kitchen tickets fall back to the trimmed
                                // kitchen name, and otherwise the trimmed meal name is used.
                                string tmpMealName = "";
                                if (this.getString(printInfo, "type") == "2")
                                {
                                    tmpMealName = this.getString(meal, "mealKitchenName").Trim();
                                }
                                if (string.IsNullOrEmpty(tmpMealName))
                                {
                                    tmpMealName = this.getString(meal, "mealName").Trim();
                                }
                                // This path leaves 5 more pixels before the price than the
                                // language path above.
                                tmpMaxHeight += drawAndReturnHeight(drawingPane, tmpMealName, font, myDefaultBrush, hasMealQTY ? 70 : 0, iPositionY + tmpMaxHeight, drawImage.Width - (hasMealQTY ? 70 : 0) - (this.getBool(mealInfo, "mealPrice") ? mealMoneyWidth + 5 : 0), "left");
                                tmpMaxHeight += 2;
                            }
                            // Extra gap under the name block before the specification and
                            // modifiers.
                            tmpMaxHeight += 2;
                            if (tmpMaxHeight > iMaxHeight)
                            {
                                iMaxHeight = tmpMaxHeight;
                            }
                            //规格
                            if (meal.ContainsKey("mealSpecification"))
                            {
                                // Specification names come from specificationNameLanguages on the
                                // meal itself, falling back to the specification's name. The block
                                // is skipped when that name is empty.
                                Dictionary<string, object> specificationInfo = this.getDict(meal, "mealSpecification");
                                if (specificationInfo != null && this.getString(specificationInfo, "name").Length > 0)
                                {
                                    font = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_1_0", 20) / 2);
                                    ArrayList mealModifierOptioneSpecificationList = new ArrayList();
                                    Dictionary<string, int> mealModifierOptioneSpecificationLanguageMap = new Dictionary<string, int>();
                                    Dictionary<string, object> specificationNameLanguages = this.getDict(meal, "specificationNameLanguages");
                                    foreach (int languageId in languageIds)
                                    {
                                        String specification = "";
                                        if (specificationNameLanguages.ContainsKey(languageId.ToString()))
                                        {
                                            specification = this.getString(specificationNameLanguages, languageId.ToString());
                                        }
                                        else
                                        {
                                            specification = this.getString(specificationInfo, "name");
                                        }
                                        if (!string.IsNullOrEmpty(specification) && !mealModifierOptioneSpecificationLanguageMap.ContainsKey(specification))
                                        {
                                            mealModifierOptioneSpecificationLanguageMap.Add(specification, languageId);
                                            mealModifierOptioneSpecificationList.Add(specification);
                                        }
                                    }
                                    //去除重复数据, 打印时显示中英文是从languageId的配置顺序来决定的
                                    mealModifierOptioneSpecificationList = ArrayListUtil.RemoveDuplicates(mealModifierOptioneSpecificationList);
                                    int tmpHeight = 0;
                                    int tmpWidth = hasMealQTY ? 70 : 0;
                                    foreach (string specification in mealModifierOptioneSpecificationLanguageMap.Keys)
                                    {
                                        int languageId = mealModifierOptioneSpecificationLanguageMap[specification];
                                        Font tmpFont = (Font)font.Clone();
                                        if (mealInfo.ContainsKey("size_1_" + languageId.ToString()))
                                        {
                                            tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_1_" + languageId.ToString(), 20) / 2);
                                        }
                                        // Specification names sit side by side on one line below
                                        // the meal name, each 3 pixels after the previous one.
                                        // Passing the tallest height so far as the minimum keeps
                                        // later names vertically centered against the tallest one
                                        // drawn.
                                        SizeF tmpSize = drawAndReturnSize(drawingPane, specification, tmpFont, myDefaultBrush, tmpWidth, iPositionY + iMaxHeight, drawImage.Width - tmpWidth, tmpHeight, "left");
                                        if (tmpHeight < (int)tmpSize.Height)
                                        {
                                            tmpHeight = (int)tmpSize.Height;
                                        }
                                        tmpWidth += (int)tmpSize.Width + 3;
                                    }
                                    // Advances by the height of the specification line plus a gap.
                                    iMaxHeight += tmpHeight;
                                    iMaxHeight += 2;
                                }
                            }
                            //打印排序数组，没有使用的也就不需要打印出来了
                            object[] sortList = new object[2] { "note", "modifier" };
                            if (this.getObject(mealInfo, "sortList") is object[])
                            {
                                sortList = this.getObjectList(mealInfo, "sortList");
                            }
                            if (sortList == null)
                            {
                                sortList = new object[2] { "note", "modifier" };
                            }
                            foreach (object tmpSortType in sortList)
                            {
                                switch (tmpSortType.ToString().ToLower())
                                {
                                    case "note":
                                        if (this.getBool(mealInfo, "note") && this.getString(meal, "note").Length > 0)
                                        {
                                            // note_size, when present, overrides the general
                                            // size_1_0 for the note line.
                                            float noteSize = getSingle(mealInfo, "size_1_0", 20);
                                            if (mealInfo.ContainsKey("note_size"))
                                            {
                                                noteSize = getSingle(mealInfo, "note_size", 20);
                                            }
                                            font = new Font(myDefaultFont.FontFamily.Name, noteSize / 2);
                                            // The note starts at the left edge, not after the
                                            // quantity gutter, and wraps across the full width.
                                            iMaxHeight += drawAndReturnHeight(drawingPane, "Note:" + this.getString(meal, "note"), font, myDefaultBrush, 0, iPositionY + iMaxHeight, drawImage.Width, "left");
                                            iMaxHeight += 2;
                                        }
                                        break;
                                    case "modifier":
                                        // Modifiers are drawn only when the list is an object
                                        // array; any other value skips them.
                                        if (this.getObject(meal, "orderModifierInfoVOList") is object[])
                                        {
                                            font = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_1_0", 20) / 2);
                                            foreach (Dictionary<string, object> modifier in this.getObjectList(meal, "orderModifierInfoVOList"))
                                            {
                                                // A modifier with its own scheme list shows only on
                                                // the schemes listed there, compared as text against
                                                // the printInfo id. A modifier without that list
                                                // shows wherever its meal shows.
                                                if (this.getObject(modifier, "modifierOptionPrintingSchemeIds") is object[])
                                                {
                                                    //配置值
                                                    object[] modifierOptionPrintingSchemeIds = this.getObjectList(modifier, "modifierOptionPrintingSchemeIds");
                                                    bool inThisScheme = false;
                                                    foreach (object tmpId in modifierOptionPrintingSchemeIds)
                                                    {
                                                        if (tmpId != null && tmpId.ToString() == this.getString(printInfo, "id"))
                                                        {
                                                            inThisScheme = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!inThisScheme)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                // Every modifier line starts at the same gutter as
                                                // the meal name.
                                                int iPositionX = hasMealQTY ? 70 : 0;
                                                int nMealMaxHeight = 0;
                                                int nMealMaxWidth = 0;
                                                string text1 = "";
                                                // The modifier price is drawn right-aligned first,
                                                // and only when prices are on and the meal's
                                                // materialPriceHideEnable is "0". Its width plus 3
                                                // is reserved so that names wrap before reaching it.
                                                if (this.getBool(mealInfo, "mealPrice") && this.getString(meal, "materialPriceHideEnable") == "0")
                                                {
                                                    text1 = text1 + " $" + (this.getDecimal(modifier, "totalAmount") / 100).ToString("0.00");
                                                    SizeF tmpFontSize = drawAndReturnSize(drawingPane, text1, font, myDefaultBrush, iPositionX, iPositionY + iMaxHeight, drawImage.Width - iPositionX, nMealMaxHeight, "right");
                                                    if (nMealMaxHeight < (int)tmpFontSize.Height)
                                                    {
                                                        nMealMaxHeight = (int)tmpFontSize.Height;
                                                    }
                                                    nMealMaxWidth = (int)tmpFontSize.Width + 3;
                                                }
                                                // The quantity is shown per unit of the meal, using
                                                // integer division: a modifier quantity of 4 on a
                                                // meal of 2 shows "+2". A missing meal quantity
                                                // counts as 1.
                                                text1 = "+" + Convert.ToString(this.getInt32(modifier, "quantity") / this.getInt32(meal, "quantity", 1));
                                                ArrayList mealModifierOptioneNameList = new ArrayList();
                                                Dictionary<string, int> mealModifierOptioneNameLanguageMap = new Dictionary<string, int>();
                                                bool hasKitLang = false;
                                                //厨房的英文也要维护呀的。。。
                                                if (this.getString(printInfo, "type") == "2" && this.getObject(modifier, "modifierOptionNameLanguages") is Dictionary<string, object>)
                                                {
                                                    // Reached only on kitchen tickets where
                                                    // modifierOptionNameLanguages is a dictionary. Names
                                                    // then come from modifierOptionKitchenNameLanguages,
                                                    // with modifierOptionKitchenName used for each
                                                    // language that has no entry.
                                                    Dictionary<string, object> modifierOptionKitchenNameLanguages = this.getDict(modifier, "modifierOptionKitchenNameLanguages");
                                                    if (modifierOptionKitchenNameLanguages != null && modifierOptionKitchenNameLanguages.Count > 0)
                                                    {
                                                        foreach (int languageId in languageIds)
                                                        {
                                                            hasKitLang = true;
                                                            String languageName = "";
                                                            if (modifierOptionKitchenNameLanguages.ContainsKey(languageId.ToString()))
                                                            {
                                                                languageName = this.getString(modifierOptionKitchenNameLanguages, languageId.ToString());
                                                            }
                                                            else
                                                            {
                                                                languageName = this.getString(modifier, "modifierOptionKitchenName");
                                                            }
                                                            if (!string.IsNullOrEmpty(languageName) && !mealModifierOptioneNameLanguageMap.ContainsKey(languageName))
                                                            {
                                                                mealModifierOptioneNameLanguageMap.Add(languageName, languageId);
                                                                mealModifierOptioneNameList.Add(languageName);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Regular option names are used when no kitchen
                                                // names were collected, with modifierName as the
                                                // fallback for a missing or empty translation.
                                                if (!hasKitLang || mealModifierOptioneNameList.Count <= 0)
                                                {
                                                    //优化项名称
                                                    Dictionary<string, object> modifierOptionNameLanguages = this.getDict(modifier, "modifierOptionNameLanguages");
                                                    foreach (int languageId in languageIds)
                                                    {
                                                        hasKitLang = true;
                                                        String languageName = "";
                                                        if (modifierOptionNameLanguages != null && modifierOptionNameLanguages.ContainsKey(languageId.ToString()))
                                                        {
                                                            languageName = this.getString(modifierOptionNameLanguages, languageId.ToString());
                                                        }
                                                        if (string.IsNullOrEmpty(languageName))
                                                        {
                                                            languageName = this.getString(modifier, "modifierName");
                                                        }
                                                        if (!string.IsNullOrEmpty(languageName) && !mealModifierOptioneNameLanguageMap.ContainsKey(languageName))
                                                        {
                                                            mealModifierOptioneNameLanguageMap.Add(languageName, languageId);
                                                            mealModifierOptioneNameList.Add(languageName);
                                                        }
                                                    }
                                                }
                                                //去除重复数据, 打印时显示中英文是从languageId的配置顺序来决定的
                                                mealModifierOptioneNameList = ArrayListUtil.RemoveDuplicates(mealModifierOptioneNameList);

                                                // The "*" after the quantity, as in "+2*", appears
                                                // only when option names follow it.
                                                SizeF quantityTextSize = drawAndReturnSize(drawingPane, text1 + (mealModifierOptioneNameList.Count > 0 ? "*" : ""), font, myDefaultBrush, iPositionX, iPositionY + iMaxHeight, drawImage.Width - iPositionX, "left");
                                                if (nMealMaxHeight < (int)quantityTextSize.Height)
                                                {
                                                    nMealMaxHeight = (int)quantityTextSize.Height;
                                                }
                                                iPositionX += (int)quantityTextSize.Width + 2;
                                                // pText marks where the names start and serves as
                                                // the left margin when a name wraps.
                                                int pText = iPositionX;
                                                if (mealModifierOptioneNameList.Count > 0)
                                                {
                                                    foreach (string name in mealModifierOptioneNameLanguageMap.Keys)
                                                    {
                                                        int languageId = mealModifierOptioneNameLanguageMap[name];
                                                        Font tmpFont = (Font)font.Clone();
                                                        if (mealInfo != null && mealInfo.ContainsKey("size_1_" + languageId.ToString()))
                                                        {
                                                            tmpFont = new Font(myDefaultFont.FontFamily.Name, getSingle(mealInfo, "size_1_" + languageId.ToString(), 20) / 2);
                                                        }
                                                        // The first name always goes on the current line. A
                                                        // later name that does not fit between x and the
                                                        // price reserve moves down by the current line
                                                        // height and returns to pText. For example, x 300 on
                                                        // the 576 canvas with an 80-pixel reserve leaves 196
                                                        // pixels, so a name 220 pixels wide wraps.
                                                        if (pText != iPositionX)
                                                        {
                                                            int nameWidth = (int)drawingPane.MeasureString(name, tmpFont).Width;
                                                            if (nameWidth > drawImage.Width - iPositionX - nMealMaxWidth)
                                                            {
                                                                iMaxHeight += nMealMaxHeight;
                                                                iMaxHeight += 2;
                                                                nMealMaxHeight = 0;
                                                                iPositionX = pText;
                                                            }
                                                        }
                                                        // Each name is confined to the width left before the
                                                        // price reserve and is centered against the tallest
                                                        // text on its line so far.
                                                        SizeF tmpFontSize2 = drawAndReturnSize(drawingPane, name, tmpFont, myDefaultBrush, iPositionX, iPositionY + iMaxHeight, drawImage.Width - iPositionX - nMealMaxWidth, nMealMaxHeight, "left");
                                                        if (nMealMaxHeight < (int)tmpFontSize2.Height)
                                                        {
                                                            nMealMaxHeight = (int)tmpFontSize2.Height;
                                                        }
                                                        iPositionX += (int)tmpFontSize2.Width + 2;
                                                    }
                                                    text1 = "";
                                                }
                                                else
                                                {
                                                    // Without translated names, kitchen tickets use the
                                                    // kitchen option name when present; otherwise
                                                    // modifierName is used.
                                                    if (this.getString(printInfo, "type") == "2" && this.getString(modifier, "modifierOptionKitchenName").Length > 0)
                                                    {
                                                        text1 += this.getString(modifier, "modifierOptionKitchenName");
                                                    }
                                                    else
                                                    {
                                                        text1 += this.getString(modifier, "modifierName");
                                                    }
                                                    SizeF tmpFontSize2 = drawAndReturnSize(drawingPane, text1, font, myDefaultBrush, iPositionX, iPositionY + iMaxHeight, drawImage.Width - iPositionX - nMealMaxWidth, nMealMaxHeight, "left");
                                                    if (nMealMaxHeight < (int)tmpFontSize2.Height)
                                                    {
                                                        nMealMaxHeight = (int)tmpFontSize2.Height;
                                                    }
                                                    iPositionX += (int)tmpFontSize2.Width + 2;
                                                    text1 = "";
                                                }
                                                // Each modifier adds its full height, including any
                                                // wrapped lines, plus a gap.
                                                iMaxHeight += nMealMaxHeight;
                                                iMaxHeight += 2;
                                            }
                                        }
                                        break;
                                    default: break;
                                }
                            }
                        }
                        //end update height
                        iPositionY += iMaxHeight;
                        //下划线
                        if (this.getBool(mealInfo, "partingLine"))
                        {
                            // With partingLine on, every printed meal gets its own divider.
                            iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);

                            iPositionY += 2;
                        }
                    }
                }
                // Without per-meal lines, a single divider closes the whole meal list.
                if (!this.getBool(mealInfo, "partingLine"))
                {
                    iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                    iPositionY += 2;
                }
            }
            #endregion
            #region ==================订单备注开始==================
            Dictionary<string, object> noteInfo = this.getDict(ticketConfig, "note");
            // The note prints whenever orderNote is on, so an order without a note still shows
            // "Note:".
            if (this.getBool(noteInfo, "orderNote"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(noteInfo, "size_1_0", 20) / 2);
                string orderNote = this.getString(orderInfo, "note").Trim();
                // Left-aligned and wrapped across the full width.
                iPositionY += drawAndReturnHeight(drawingPane, "Note:" + orderNote, font, myDefaultBrush, 0, iPositionY, drawImage.Width);
                iPositionY += 2;
                iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
            }
            #endregion
            #region==================结算费用开始==================
            // Label sizes start at 8, which is 4 pt after halving, and are replaced by
            // size_1_<enLang> and size_1_<zhLang>. When a language is not configured its id stays
            // 0, so the key becomes size_1_0, the general line size.
            float enExpenseLabelFontSize = 8f;
            float zhExpenseLabelFontSize = 8f;
            Dictionary<string, object> expenseInfo = this.getDict(ticketConfig, "expense");
            if (expenseInfo != null && expenseInfo.ContainsKey("size_1_" + enLang.ToString()))
            {
                enExpenseLabelFontSize = getSingle(expenseInfo, "size_1_" + enLang.ToString(), 20);
            }
            if (expenseInfo != null && expenseInfo.ContainsKey("size_1_" + zhLang.ToString()))
            {
                zhExpenseLabelFontSize = getSingle(expenseInfo, "size_1_" + zhLang.ToString(), 20);
            }

            if (this.getBool(expenseInfo, "smallTotal"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                // Each expense line draws its label first. The amount is then drawn right-aligned
                // at the same y with the label height as its minimum, so both are centered in the
                // same band, and the line advances by the taller of the two.
                expenseLabel label = new expenseLabel("Subtotal", "小计", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                // The subtotal adds meal and modifier amounts before converting from cents: 1500
                // and 250 give "$17.50".
                decimal smallTotal = (this.getDecimal(orderInfo, "mealAmount") + this.getDecimal(orderInfo, "modifierAmount")) / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            if (this.getBool(expenseInfo, "discountAmount") && this.getDecimal(orderInfo, "discountAmount") > 0)
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                // Platform orders label the discount as redeemed points; third-party orders use a
                // generic discount label.
                expenseLabel label = new expenseLabel("Redeem Points", "积分抵现", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                if (isThirdChannel)
                {
                    label = new expenseLabel("Discount Amount", "优惠金额", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                }
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "discountAmount") / 100;
                // Discounts print with a leading minus, as in "-$3.00".
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "-$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            // The coupon line needs the switch key present and true, and a positive
            // couponDiscountPrice on the order.
            if (expenseInfo.ContainsKey("couponDiscountPrice") && this.getBool(expenseInfo, "couponDiscountPrice") && this.getDecimal(orderInfo, "couponDiscountPrice") > 0)
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Coupon Code", "优惠券", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "couponDiscountPrice") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "-$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            if (this.getBool(expenseInfo, "tax"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                // Third-party orders print one combined tax line from taxFee; all other orders
                // list each entry of taxFeeVOList.
                if (isThirdChannel)
                {
                    int expenseMaxHeight = 0;
                    expenseLabel label = new expenseLabel("Tax", "税", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                    int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                    if (expenseMaxHeight < tmpMaxHeight)
                    {
                        expenseMaxHeight = tmpMaxHeight;
                    }
                    decimal smallTotal = this.getDecimal(orderInfo, "taxFee") / 100;
                    tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                    if (expenseMaxHeight < tmpMaxHeight)
                    {
                        expenseMaxHeight = tmpMaxHeight;
                    }
                    iPositionY += expenseMaxHeight;
                    iPositionY += 2;
                }
                else if (this.getObject(orderInfo, "taxFeeVOList") is object[])
                {
                    // Each entry in the list must be a dictionary or null; null entries are
                    // skipped.
                    foreach (Dictionary<string, object> taxTypeInfo in this.getObjectList(orderInfo, "taxFeeVOList"))
                    {
                        if (taxTypeInfo == null)
                        {
                            continue;
                        }
                        // Tax-exempt entries print no line.
                        if (this.getString(taxTypeInfo, "isTaxExempt") == "1")
                        {
                            continue;
                        }
                        int expenseMaxHeight = 0;
                        string taxName = "";
                        // Name priority: displayName first, then taxName for custom (isDiy) taxes,
                        // then the built-in name for nameKey in the default language.
                        if (this.getString(taxTypeInfo, "displayName").Length > 0)
                        {
                            taxName = this.getString(taxTypeInfo, "displayName");
                        }
                        else if (this.getBool(taxTypeInfo, "isDiy"))
                        {
                            taxName = this.getString(taxTypeInfo, "taxName");
                        }
                        else
                        {
                            string nameKey = this.getString(taxTypeInfo, "nameKey");
                            taxName = defaultLanguageCode == "zh-hans" ? (zhTaxNames.ContainsKey(nameKey) ? zhTaxNames[nameKey] : "") : (enTaxNames.ContainsKey(nameKey) ? enTaxNames[nameKey] : "");
                        }
                        // The rate is a fraction shown as a percentage: 0.0875 × 100000000 /
                        // 1000000 = 8.75, printed as "(8.75%)". The "#.######" format drops
                        // trailing zeros and prints nothing for 0, which gives "(%)".
                        taxName += "(" + (this.getDecimal(taxTypeInfo, "rate") * 100000000 / 1000000).ToString("#.######") + "%)";
                        // Tax names always use the English label size and are drawn left-aligned
                        // across the full width rather than through drawExpenseLabel, so they are
                        // never repeated in a second language.
                        int tmpMaxHeightT = drawAndReturnHeight(drawingPane, taxName, new Font(myDefaultFont.FontFamily.Name, enExpenseLabelFontSize / 2), myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                        if (expenseMaxHeight < tmpMaxHeightT)
                        {
                            expenseMaxHeight = tmpMaxHeightT;
                        }
                        decimal smallTotal = this.getDecimal(taxTypeInfo, "taxFee") / 100;
                        tmpMaxHeightT = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                        if (expenseMaxHeight < tmpMaxHeightT)
                        {
                            expenseMaxHeight = tmpMaxHeightT;
                        }
                        iPositionY += expenseMaxHeight;
                        iPositionY += 2;
                    }
                }
            }
            if (this.getBool(expenseInfo, "tip"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                // A positive tipPercent such as 15 adds "(15%)" after the tip label as its remark;
                // 0 or a negative value adds nothing.
                decimal tipPercent = this.getDecimal(orderInfo, "tipPercent");
                string tipPercentStr = "";
                if (tipPercent > 0)
                {
                    tipPercentStr = "(" + tipPercent.ToString() + "%)";
                }
                expenseLabel label = new expenseLabel("Tip", "小费", enExpenseLabelFontSize, zhExpenseLabelFontSize, tipPercentStr);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "tip") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            // The packaging fee prints only when it is switched on and positive.
            if (this.getBool(expenseInfo, "boxFee") && this.getDecimal(orderInfo, "boxFee") > 0)
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Packaging Fee", "打包费", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "boxFee") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            if (this.getBool(expenseInfo, "serviceFee") && this.getDecimal(orderInfo, "serviceFee") > 0)
            {
                // Converted from cents before the line is drawn.
                decimal smallTotal = this.getDecimal(orderInfo, "serviceFee") / 100;
                if (smallTotal != 0)
                {
                    Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                    int expenseMaxHeight = 0;
                    expenseLabel label = new expenseLabel("Service Charge", "服务费", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                    int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                    if (expenseMaxHeight < tmpMaxHeight)
                    {
                        expenseMaxHeight = tmpMaxHeight;
                    }
                    tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                    if (expenseMaxHeight < tmpMaxHeight)
                    {
                        expenseMaxHeight = tmpMaxHeight;
                    }
                    iPositionY += expenseMaxHeight;
                    iPositionY += 2;
                }
            }
            // The delivery fee prints only for order type 2, the delivery entry in orderTypeDic,
            // and it prints even when the fee is 0.
            if (this.getBool(expenseInfo, "deliveryFee") && this.getDecimal(orderInfo, "orderType") == 2)
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Delivery Fee", "配送费", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "deliveryFee") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            // Skipped for third-party orders. A missing convFee key prints "$0.00".
            if (!isThirdChannel && this.getBool(expenseInfo, "convFee"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Convenience Fee", "平台费", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = (orderInfo.ContainsKey("convFee") ? this.getDecimal(orderInfo, "convFee") : 0) / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            //转账手续费
            if (!isThirdChannel && this.getBool(expenseInfo, "transactionFee"))
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_1_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Other Fee", "信用卡手续费", enExpenseLabelFontSize, zhExpenseLabelFontSize);
                // A transactionFeeName replaces both labels with the same text, and
                // drawExpenseLabel then prints it only once.
                if (this.getString(orderInfo, "transactionFeeName").Length > 0)
                {
                    label = new expenseLabel(this.getString(orderInfo, "transactionFeeName").Trim(), this.getString(orderInfo, "transactionFeeName").Trim(), enExpenseLabelFontSize, zhExpenseLabelFontSize);
                }
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "transactionFee") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            // The total uses the larger sizes: labels take size_2_<enLang> and size_2_<zhLang>,
            // falling back to the expense label sizes, and the amount takes size_2_0.
            if (this.getBool(expenseInfo, "subTotal"))
            {
                float enExpenseLabelFontSize2 = enExpenseLabelFontSize;
                float zhExpenseLabelFontSize2 = zhExpenseLabelFontSize;
                if (expenseInfo.ContainsKey("size_2_" + enLang.ToString()))
                {
                    enExpenseLabelFontSize2 = getSingle(expenseInfo, "size_2_" + enLang.ToString(), 20);
                }
                if (expenseInfo.ContainsKey("size_2_" + zhLang.ToString()))
                {
                    zhExpenseLabelFontSize2 = getSingle(expenseInfo, "size_2_" + zhLang.ToString(), 20);
                }
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_2_0", 20) / 2);
                int expenseMaxHeight = 0;
                expenseLabel label = new expenseLabel("Total", "总计", enExpenseLabelFontSize2, zhExpenseLabelFontSize2);
                int tmpMaxHeight = drawExpenseLabel(drawingPane, label, iPositionY, drawImage.Width, defaultLanguageCode, languageCodeList, myDefaultFont, myDefaultBrush);
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                decimal smallTotal = this.getDecimal(orderInfo, "subTotal") / 100;
                tmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + smallTotal.ToString("0.00"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, expenseMaxHeight, "right");
                if (expenseMaxHeight < tmpMaxHeight)
                {
                    expenseMaxHeight = tmpMaxHeight;
                }
                iPositionY += expenseMaxHeight;
                iPositionY += 2;
            }
            // Card and cash prices are laid out as two centered half-width columns, with labels on
            // the first row and amounts on the second. They always use the default 12 pt font, and
            // a "/" is centered over both rows between the columns.
            if (!isThirdChannel && this.getBool(expenseInfo, "cardCashPrice"))
            {
                //线
                iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
                float enExpenseLabelFontSize2 = enExpenseLabelFontSize;
                float zhExpenseLabelFontSize2 = zhExpenseLabelFontSize;
                if (expenseInfo.ContainsKey("size_2_" + enLang.ToString()))
                {
                    enExpenseLabelFontSize2 = getSingle(expenseInfo, "size_2_" + enLang.ToString(), 20);
                }
                if (expenseInfo.ContainsKey("size_2_" + zhLang.ToString()))
                {
                    zhExpenseLabelFontSize2 = getSingle(expenseInfo, "size_2_" + zhLang.ToString(), 20);
                }
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(expenseInfo, "size_2_0", 20) / 2);
                int pMaxHeight = 0;
                int cardPriceHeight = 0;
                int thisTmpMaxHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? "刷卡价" : "Card Price", myDefaultFont, myDefaultBrush, 0, iPositionY, (drawImage.Width / 2), "center");
                if (pMaxHeight < thisTmpMaxHeight)
                {
                    pMaxHeight = thisTmpMaxHeight;
                }
                thisTmpMaxHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? "现金价" : "Cash Price", myDefaultFont, myDefaultBrush, (drawImage.Width / 2), iPositionY, (drawImage.Width / 2), "center");
                if (pMaxHeight < thisTmpMaxHeight)
                {
                    pMaxHeight = thisTmpMaxHeight;
                }
                cardPriceHeight += pMaxHeight;
                pMaxHeight = 0;
                thisTmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + (this.getDecimal(orderInfo, "cardPrice") / 100).ToString("0.00"), myDefaultFont, myDefaultBrush, 0, iPositionY + cardPriceHeight, (drawImage.Width / 2), "center");
                if (pMaxHeight < thisTmpMaxHeight)
                {
                    pMaxHeight = thisTmpMaxHeight;
                }
                thisTmpMaxHeight = drawAndReturnHeight(drawingPane, "$" + (this.getDecimal(orderInfo, "cashPrice") / 100).ToString("0.00"), myDefaultFont, myDefaultBrush, (drawImage.Width / 2), iPositionY + cardPriceHeight, (drawImage.Width / 2), "center");
                if (pMaxHeight < thisTmpMaxHeight)
                {
                    pMaxHeight = thisTmpMaxHeight;
                }
                cardPriceHeight += pMaxHeight;
                // The slash's rectangle spans both rows, so center alignment places it midway
                // between the columns and between the rows.
                drawingPane.DrawString("/", myDefaultFont, myDefaultBrush, new Rectangle(0, iPositionY, drawImage.Width, cardPriceHeight), this.getAlign("center"));
                iPositionY += cardPriceHeight;
                iPositionY += 2;
            }
            #endregion
            #region ==================支付信息开始==================
            //line
            iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
            iPositionY += 2;
            Dictionary<string, object> payInfo = this.getDict(ticketConfig, "pay");
            if (this.getBool(payInfo, "showPart"))
            {
                int tmpMaxHeight = 0;
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(payInfo, "size_1_0", 20) / 2);
                // The pay font prefers size_1_<default id> over size_1_0.
                if (payInfo.ContainsKey("size_1_" + defaultLanguageId.ToString()))
                {
                    font = new Font(myDefaultFont.FontFamily.Name, getSingle(payInfo, "size_1_" + defaultLanguageId.ToString(), 20) / 2);
                }
                if (this.getBool(payInfo, "orderSn"))
                {
                    tmpMaxHeight = 0;
                    // The label sits on the left, and the value is right-aligned in the space
                    // after it.
                    SizeF tmpSize = drawAndReturnSize(drawingPane, defaultLanguageCode == "zh-hans" ? "订单号" : "Order Number", font, myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                    int tmpMHeight = (int)tmpSize.Height + 1;
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    tmpMHeight = drawAndReturnHeight(drawingPane, this.getString(orderInfo, "orderSn").Trim(), font, myDefaultBrush, (int)tmpSize.Width + 2, iPositionY, drawImage.Width - (int)tmpSize.Width - 2, "right");
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    tmpMaxHeight += 2;
                    iPositionY += tmpMaxHeight;
                }
                // Third-party orders also show the platform's own order id, labeled with the
                // platform name, whenever the pay section is on.
                if (isThirdChannel)
                {
                    tmpMaxHeight = 0;
                    SizeF tmpSize = drawAndReturnSize(drawingPane, (defaultLanguageCode == "zh-hans" ? "订单号" : "Order Number") + "(" + thirdChannelName + ")", font, myDefaultBrush, 0, iPositionY, drawImage.Width, "left");
                    int tmpMHeight = (int)tmpSize.Height + 1;
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    tmpMHeight = drawAndReturnHeight(drawingPane, this.getString(orderInfo, "channelOrderId"), font, myDefaultBrush, (int)tmpSize.Width + 2, iPositionY, drawImage.Width - (int)tmpSize.Width - 2, "right");
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    tmpMaxHeight += 2;
                    iPositionY += tmpMaxHeight;
                }
                if (this.getBool(payInfo, "payStatus"))
                {
                    tmpMaxHeight = 0;
                    // The status label is drawn at the left. Its text is then right-aligned over
                    // the full width on the same line.
                    int tmpMHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? "支付状态" : "Payment Status", font, myDefaultBrush, 0, iPositionY, drawImage.Width);
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    // An unknown status code prints only the label.
                    if (payStatusDic.ContainsKey(this.getString(orderInfo, "payStatus")))
                    {
                        tmpMHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? payStatusDic[this.getString(orderInfo, "payStatus")].Zh : payStatusDic[this.getString(orderInfo, "payStatus")].En, font, myDefaultBrush, 0, iPositionY, drawImage.Width, "right");
                        if (tmpMaxHeight < tmpMHeight)
                        {
                            tmpMaxHeight = tmpMHeight;
                        }
                    }
                    iPositionY += tmpMaxHeight;
                    iPositionY += 2;
                }
                if (this.getBool(payInfo, "payType"))
                {
                    tmpMaxHeight = 0;
                    int tmpMHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? "支付方式" : "Payment Method", font, myDefaultBrush, 0, iPositionY, drawImage.Width);
                    if (tmpMaxHeight < tmpMHeight)
                    {
                        tmpMaxHeight = tmpMHeight;
                    }
                    if (payTypeDic.ContainsKey(this.getString(orderInfo, "payType")))
                    {
                        tmpMHeight = drawAndReturnHeight(drawingPane, defaultLanguageCode == "zh-hans" ? payTypeDic[this.getString(orderInfo, "payType")].Zh : payTypeDic[this.getString(orderInfo, "payType")].En, font, myDefaultBrush, 0, iPositionY, drawImage.Width, "right");
                        if (tmpMaxHeight < tmpMHeight)
                        {
                            tmpMaxHeight = tmpMHeight;
                        }
                    }
                    iPositionY += tmpMaxHeight;
                    iPositionY += 2;
                }
                iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
            }
            // Kitchen tickets end with the channel name in centered 12 pt text. For third-party
            // orders, the order type replaces it when the type is known.
            if (this.getString(printInfo, "type") == "2")
            {
                string PrintOrderChannelNameStr = PrintOrderChannelName;
                //三方平台订单类型
                if (isThirdChannel)
                {
                    int ordertypeId = getInt32(orderInfo, "orderType");
                    PrintOrderChannelNameStr = orderTypeDic.ContainsKey(ordertypeId.ToString()) ? (defaultLanguageCode == "zh-hans" ? orderTypeDic[ordertypeId.ToString()].Zh : orderTypeDic[ordertypeId.ToString()].En) : PrintOrderChannelNameStr;
                }
                iPositionY += drawAndReturnHeight(drawingPane, PrintOrderChannelNameStr, myDefaultFont, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
                iPositionY += 2;
            }
            #endregion
            #region==================底部信息开始==================
            Dictionary<string, object> footerInfo = this.getDict(ticketConfig, "footer");
            // getDict never returns null, so this block always runs; each footer item is still
            // switched on or off separately.
            if (footerInfo != null)
            {
                Font font = new Font(myDefaultFont.FontFamily.Name, getSingle(footerInfo, "size_1_0", 20) / 2);
                if (this.getBool(footerInfo, "ticketImage"))
                {
                    if (this.getString(footerInfo, "imageInstructions").Length > 0)
                    {
                        iPositionY += drawAndReturnHeight(drawingPane, this.getString(footerInfo, "imageInstructions"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    }
                    if (this.getString(footerInfo, "imageUrl").Length > 0)
                    {
                        // The footer picture is scaled to 260 pixels wide, centered, and cached on
                        // disk like the logo.
                        iPositionY += this.drawImage(drawingPane, this.getString(footerInfo, "imageUrl").Trim(), iPositionY, drawImage.Width, 260);
                    }
                }
                // The bottom text uses the larger size_2_0 size.
                font = new Font(myDefaultFont.FontFamily.Name, getSingle(footerInfo, "size_2_0", 20) / 2);
                if (this.getBool(footerInfo, "bottomText") && this.getString(footerInfo, "bottomTextInstructions").Length > 0)
                {
                    iPositionY += drawAndReturnHeight(drawingPane, this.getString(footerInfo, "bottomTextInstructions"), font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }
                if (this.getBool(footerInfo, "printerName") || this.getBool(footerInfo, "printerTime"))
                {
                    font = new Font(myDefaultFont.FontFamily.Name, getSingle(footerInfo, "size_1_0", 20) / 2);
                    // The printed time and the printer name are appended straight after "PRINTED:"
                    // in that order, with no separator between them.
                    string footerTip = "PRINTED:";
                    if (this.getBool(footerInfo, "printerTime"))
                    {
                        // Uses the local clock, with Chinese AM/PM designators replaced as
                        // elsewhere.
                        footerTip += DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt").Replace("上午", "AM").Replace("下午", "PM");
                    }
                    if (this.getBool(footerInfo, "printerName"))
                    {
                        footerTip += this.getString(printInfo, "name");
                    }
                    iPositionY += drawAndReturnHeight(drawingPane, footerTip, font, myDefaultBrush, 0, iPositionY, drawImage.Width, "center");
                    iPositionY += 2;
                }

            }

            // Closing divider under the footer, drawn whatever was enabled.
            iPositionY += drawLine(drawingPane, iPositionY, drawImage.Width, pen);
            #endregion
            //结束
            /*************打印内容结束**************/
            //画布加长
            iPositionY += 80;
            // The dots are drawn 80 pixels below the last divider, inside the iPositionY + 80
            // height that is kept, so the strip has a visible mark at its end. Content ending at
            // 1000 puts the dots at 1080 and keeps 1160 rows.
            drawingPane.DrawString("..", myDefaultFont, myDefaultBrush, 0, iPositionY);
            //是否打印
            if (printer == null || this._iniFile.IniReadvalue("PRINTER", "TOIMAGE", "FALSE") == "TRUE")
            {
                //创建打印文件夹
                string printer_image_folder = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "printer_image");
                // Errors creating the folder are ignored; the later Save then fails and is ignored
                // too, so the job ends without output.
                if (System.IO.Directory.Exists(printer_image_folder) == false) //如果不存在就创建file文件夹　　　　
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(printer_image_folder);
                    }
                    catch { }
                }
                // The picture name joins orderId, scheme id and index name with hyphens; an index
                // name of "7-2" adds "-7-2" before ".jpg".
                string print_image_name = getInt64(orderInfo, "orderId").ToString() + "-" + getInt64(printInfo, "id").ToString() + "-" + PrintIndexName + ".jpg";

                using Bitmap drawImageCC = new Bitmap(drawImage.Width, iPositionY + 80);
                // The cropped bitmap is only as tall as the content plus the 80-pixel tail, and
                // keeps the canvas resolution.
                drawImageCC.SetResolution(mResolution * scale, mResolution * scale);
                //获取画布
                using Graphics drawingPaneCC = Graphics.FromImage(drawImageCC);
                drawingPaneCC.PageUnit = GraphicsUnit.Display;
                //画布白底
                drawingPaneCC.Clear(Color.White);
                // Copies the kept top part of the tall canvas pixel for pixel; the rest of the
                // canvas is discarded.
                drawingPaneCC.DrawImage(drawImage, new Rectangle(0, 0, drawImageCC.Width, drawImageCC.Height), new Rectangle(0, 0, drawImageCC.Width, drawImageCC.Height), GraphicsUnit.Pixel);
                //保存到打印目录
                try
                {
                    drawImageCC.Save(System.IO.Path.Combine(printer_image_folder, print_image_name));
                }
                catch { }
                // Returning here skips the copy loop, the paper cut and the beeper.
                return;
            }
            else
            {
                // Each copy is sent strip by strip, then fed and cut on its own.
                for (int i = 0; i < copies; i++)
                {
                    // The block size defaults to 300 when the setting cannot be parsed and is
                    // clamped to the range 20 to 1024.
                    int block_size = 300;
                    try
                    {
                        block_size = Convert.ToInt32(_iniFile.IniReadvalue("PRINTER", "BLOCK_SIZE", 300));
                        if (block_size < 20)
                        {
                            block_size = 20;
                        }
                        if (block_size > 1024)
                        {
                            block_size = 1024;
                        }
                    }
                    catch { }
                    // Ceiling division: 1160 rows in 300-row blocks gives (1160 + 299) / 300 = 4
                    // blocks.
                    int iBlockMaxNumber = (((iPositionY + 80) + block_size - 1) / block_size);
                    var tmpMsg = UserConfig.getBaseLogMsg();
                    tmpMsg.content = "分为:" + iBlockMaxNumber + "页进行打印，每页高度:" + block_size + "总高度:" + Convert.ToString(iPositionY + 80);
                    UserConfig.globalSqlite.addLog("printerJob", (int)Front.utils.helper.LogCodeHelper.LogCode.PrinterBlockImageS, tmpMsg);
                    for (int blocki = 0; blocki < iBlockMaxNumber; blocki++)
                    {
                        int currentPrintH = block_size;
                        // The final block is cut down to the remaining height so that nothing is
                        // sent past iPositionY + 80.
                        if (((blocki + 1) * block_size) > (iPositionY + 80))
                        {
                            // With 1160 rows, the fourth block starts at row 900 and is 260 rows
                            // tall.
                            currentPrintH = (iPositionY + 80) - (blocki * block_size);
                        }
                        // Sends rows from blocki × block_size across the full canvas width.
                        printer.SendBitmap(drawImage, blocki * block_size, drawImage.Width, currentPrintH);
                        // Pauses 200 ms after each block, so a four-block ticket adds 0.8 seconds
                        // per copy.
                        System.Threading.Thread.Sleep(200);
                        var tmpMsg1 = UserConfig.getBaseLogMsg();
                        tmpMsg1.content = "发送第:" + blocki + "页 开始于:" + Convert.ToString(blocki * block_size) + "，当前页高度:" + currentPrintH;
                        UserConfig.globalSqlite.addLog("printerJob", (int)Front.utils.helper.LogCodeHelper.LogCode.PrinterBlockImageS, tmpMsg1);
                    }
                    printer.PrintSpaceLine(2); //这2行传递给下一条订单的动作
                    printer.CutPaper();          //这2行传递给下一条订单的动作
                }
                // The beeper sounds once per job, after all copies.
                printer.Sound();//蜂鸣器叫一下
            }
        }
        /// <summary>
        /// 画线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        private int drawLine(Graphics g, int y, int width, Pen pen)
        {
            // The line is drawn one pen width below y, and the method reports three pen widths of
            // height. With the width-1 pen, the line sits at y + 1 and the position advances by 3.
            g.DrawLine(pen, new Point(0, y + (int)pen.Width), new Point(width, y + (int)pen.Width));
            return (int)pen.Width * 3;
        }
        /// <summary>
        /// 居中
        /// </summary>
        /// <param name="dock"></param>
        /// <returns></returns>
        private StringFormat getAlign(string dock)
        {
            // A new StringFormat is built for every call.
            StringFormat format = new StringFormat();
            // Vertical centering inside the layout rectangle is what lets a minimum height center
            // a short text beside a taller one.
            format.LineAlignment = StringAlignment.Center;
            // Any dock other than the three names leaves the default near alignment.
            switch (dock)
            {
                case "left":
                    format.Alignment = StringAlignment.Near;
                    break;
                case "center":
                    format.Alignment = StringAlignment.Center;
                    break;
                case "right":
                    format.Alignment = StringAlignment.Far;
                    break;
            }
            return format;
        }
        /// <summary>
        /// 文字内容写入
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxWidth"></param>
        /// <returns>返回写入字体的高度</returns>
        private int drawAndReturnHeight(Graphics g, string text, Font font, Brush brush, int x, int y, int maxWidth)
        {
            // Left-aligned and with no minimum height.
            return drawAndReturnHeight(g, text, font, brush, x, y, maxWidth, "left");
        }
        /// <summary>
        /// 文字内容写入
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxWidth"></param>
        /// <param name="dock">对齐方式，目前支持left center right</param>
        /// <returns></returns>
        private int drawAndReturnHeight(Graphics g, string text, Font font, Brush brush, int x, int y, int maxWidth, string dock)
        {
            // No minimum height.
            return drawAndReturnHeight(g, text, font, brush, x, y, maxWidth, 0, dock);
        }
        /// <summary>
        /// 文字内容写入
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxWidth"></param>
        /// <param name="minHeight">最小高度</param>
        /// <param name="dock">对齐方式，目前支持left center right</param>
        /// <returns></returns>
        private int drawAndReturnHeight(Graphics g, string text, Font font, Brush brush, int x, int y, int maxWidth, int minHeight, string dock)
        {
            // The height is truncated and then 1 is added, so a measured 33.9 becomes 34.
            return (int)drawAndReturnSize(g, text, font, brush, x, y, maxWidth, minHeight, dock).Height + 1;
        }
        /// <summary>
        /// 图片写入
        /// </summary>
        /// <param name="g"></param>
        /// <param name="url"></param>
        /// <param name="y"></param>
        /// <param name="paperWidth"></param>
        /// <param name="printImageWidth"></param>
        /// <returns>返回写入图片的高度，以为垂直是原比例写入</returns>
        private int drawImage(Graphics g, string url, int y, int paperWidth, int printImageWidth)
        {
            // An empty URL returns 0 before any network access.
            if (string.IsNullOrEmpty(url))
            {
                return 0;
            }
            try
            {
                // The cache file is named by the MD5 of the URL under tmp, so each URL is
                // downloaded once and later prints read it from disk.
                string tmpF = System.IO.Path.Combine(Application.StartupPath, "tmp\\" + Lostinet.U.MD5(url));
                if (!System.IO.File.Exists(tmpF))
                {
                    WebRequest request = WebRequest.Create(url);
                    // The download waits at most 10 seconds. A timeout throws and is logged below,
                    // and the picture is then skipped.
                    request.Timeout = 10000;
                    using WebResponse response = request.GetResponse();
                    using System.Drawing.Image image = System.Drawing.Image.FromStream(response.GetResponseStream());
                    if (image != null)
                    {
                        try
                        {
                            // Makes sure the tmp folder exists before saving. A failure here is
                            // ignored, and the Save that follows throws into the log.
                            System.IO.Directory.CreateDirectory(Application.StartupPath + "\\tmp");
                        }
                        catch { }
                        image.Save(tmpF);
                    }
                }
                // Reached after a fresh download or when the cache file already existed.
                if (System.IO.File.Exists(tmpF))
                {
                    using System.Drawing.Image tmpImage = System.Drawing.Image.FromFile(tmpF);
                    int space = paperWidth - printImageWidth;
                    // The picture is scaled to printImageWidth and keeps its aspect ratio,
                    // centered on the paper. A 440 × 200 source at width 220 on the 576 canvas
                    // gives ratio 0.5, height 100 and x 178.
                    float ratio = (float)printImageWidth / tmpImage.Width;
                    int imageHeight = (int)(tmpImage.Height * ratio);
                    int imageX = space / 2;
                    // The three rendering settings are saved and restored, so only this picture is
                    // drawn with bilinear, high-quality settings.
                    System.Drawing.Drawing2D.InterpolationMode oldInterpolationMode = g.InterpolationMode;
                    System.Drawing.Drawing2D.SmoothingMode oldSmoothingMode = g.SmoothingMode;
                    System.Drawing.Drawing2D.PixelOffsetMode oldPixelOffsetMode = g.PixelOffsetMode;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    g.DrawImage(tmpImage, new RectangleF(imageX, y, printImageWidth, imageHeight), new RectangleF(0, 0, tmpImage.Width, tmpImage.Height), GraphicsUnit.Pixel);
                    g.InterpolationMode = oldInterpolationMode;
                    g.SmoothingMode = oldSmoothingMode;
                    g.PixelOffsetMode = oldPixelOffsetMode;
                    // Keeps device-pixel units for the text drawn after the picture.
                    g.PageUnit = GraphicsUnit.Display;
                    return imageHeight;
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the URL, and 0 is returned so the layout continues
                // without the picture.
                var tmpMsg = UserConfig.getBaseLogMsg();
                tmpMsg.content = "获取网络图片错误:" + url + "=============>" + e.ToString();
                UserConfig.globalSqlite.addLog("printerJob", (int)Front.utils.helper.LogCodeHelper.LogCode.PrinterImageS, tmpMsg);
            }
            return 0;
        }
        /// <summary>
        /// 文字内容写入
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        private SizeF drawAndReturnSize(Graphics g, string text, Font font, Brush brush, int x, int y, int maxWidth, string dock)
        {
            // Passes a minimum height of 0.
            return drawAndReturnSize(g, text, font, brush, x, y, maxWidth, 0, dock);
        }
        /// <summary>
        /// 返回文字大小
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxWidth"></param>
        /// <param name="minHeight">最小高度</param>
        /// <param name="dock">对齐方式，目前支持left center right</param>
        /// <returns></returns>
        private SizeF drawAndReturnSize(Graphics g, string text, Font font, Brush brush, int x, int y, int maxWidth, int minHeight, string dock)
        {
            SizeF tmpS;
            // A positive width wraps the text to that width; 0 or less measures it as one
            // unconstrained block.
            if (maxWidth > 0)
            {
                tmpS = g.MeasureString(text, font, maxWidth);
            }
            else
            {
                tmpS = g.MeasureString(text, font);
            }

            // Raising the height to the minimum makes the drawing rectangle taller, so the text is
            // centered within it.
            if (tmpS.Height < minHeight)
            {
                tmpS.Height = minHeight;
            }

            // The rectangle takes the truncated measured size plus 1, because the text is clipped
            // to its rectangle and would otherwise lose the fraction dropped by the truncation.
            Rectangle textRect = new Rectangle(x, y, maxWidth > 0 ? maxWidth : (int)tmpS.Width + 1, (int)tmpS.Height + 1);
            g.DrawString(text, font, brush, textRect, this.getAlign(dock));
            // Returns the measured size, raised to the minimum height, rather than the rectangle.
            return tmpS;
        }
        /// <summary>
        /// 打印中英文类别的名称
        /// </summary>
        /// <param name="g"></param>
        /// <param name="label"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="defaultLang"></param>
        /// <param name="langCodeList"></param>
        /// <param name="defaultFont"></param>
        /// <param name="defaultBrush"></param>
        /// <returns></returns>
        private int drawExpenseLabel(Graphics g, expenseLabel label, int y, int width, string defaultLang, String[] langCodeList, Font defaultFont, Brush defaultBrush)
        {
            // Label sizes are halved into points, as for every other config size.
            Font enLabelFont = new Font(defaultFont.FontFamily.Name, label.EnSize / 2);
            Font zhLabelFont = new Font(defaultFont.FontFamily.Name, label.ZhSize / 2);
            int expenseMaxHeight = 0;
            //使用默认语言显示
            if (langCodeList.Length <= 1)
            {
                expenseMaxHeight = (int)drawAndReturnSize(g, (defaultLang == "zh-hans" ? label.ZhText : label.EnText) + label.Remark, (defaultLang == "zh-hans" ? zhLabelFont : enLabelFont), defaultBrush, 0, y, width, expenseMaxHeight, "left").Height + 2;
            }
            else
            {
                int tmpShowWidth = 0;
                SizeF tmpSize = new SizeF(0, 0);
                // With two or more languages, the default-language text comes first and the other
                // text plus the remark follows 5 pixels to the right. When both texts are equal,
                // the first is skipped so the label appears once.
                if (label.ZhText != label.EnText)
                {
                    tmpSize = drawAndReturnSize(g, (defaultLang == "zh-hans" ? label.ZhText : label.EnText), (defaultLang == "zh-hans" ? zhLabelFont : enLabelFont), defaultBrush, 0, y, width, expenseMaxHeight, "left");
                    tmpShowWidth += (int)tmpSize.Width + 5;
                    if (expenseMaxHeight < (int)tmpSize.Height + 2)
                    {
                        expenseMaxHeight = (int)tmpSize.Height + 2;
                    }
                }
                // The second language is always the zh/en counterpart of the default: any default
                // other than zh-hans puts the Chinese text second.
                tmpSize = drawAndReturnSize(g, (defaultLang != "zh-hans" ? label.ZhText : label.EnText) + label.Remark, (defaultLang != "zh-hans" ? zhLabelFont : enLabelFont), defaultBrush, tmpShowWidth, y, width, expenseMaxHeight, "left");
                tmpShowWidth += (int)tmpSize.Width + 5;
                if (expenseMaxHeight < (int)tmpSize.Height + 2)
                {
                    expenseMaxHeight = (int)tmpSize.Height + 2;
                }
            }
            // The returned height already includes the 2-pixel gap.
            return expenseMaxHeight;
        }
        /// <summary>
        /// 配置的开关类型
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool getBool(Dictionary<string, object> dict, string key)
        {
            // Convert.ToBoolean maps bools directly and nonzero numbers to true, and accepts the
            // strings "true" and "false" in any case. A string such as "1" throws and reads as
            // false.
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToBoolean(dict[key]);
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Missing, null or unconvertible values read as 0. Strings are converted using the current
        /// culture's number format.
        /// </summary>
        private decimal getDecimal(Dictionary<string, object> dict, string key)
        {
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToDecimal(dict[key]);
                }
                catch { }
            }
            return 0;
        }
        /// <summary>
        /// 返回整数值
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private int getInt32(Dictionary<string, object> dict, string key)
        {
            // A missing, null or unconvertible value reads as 0.
            return getInt32(dict, key, 0);
        }
        /// <summary>
        /// A null or unconvertible value gives defaultValue. Convert.ToInt32 rounds fractions to
        /// the nearest even integer, so 2.5 reads as 2 and 3.5 as 4.
        /// </summary>
        private int getInt32(Dictionary<string, object> dict, string key, int defaultValue)
        {
            if (dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToInt32(dict[key]);
                }
                catch { }
            }
            return defaultValue;
        }
        /// <summary>
        /// 返回长整数值
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private long getInt64(Dictionary<string, object> dict, string key)
        {
            // Missing, null or unconvertible values read as 0, which Print then uses as the order
            // id.
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToInt64(dict[key]);
                }
                catch { }
            }
            return 0;
        }
        /// <summary>
        /// 返回浮点值
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private float getSingle(Dictionary<string, object> dict, string key, float defaultValue)
        {
            // Missing, null or unconvertible values give the caller's default, which is 20 for
            // every font size in this class.
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToSingle(dict[key]);
                }
                catch { }
            }
            return defaultValue;
        }

        /// <summary>
        /// Missing or null values read as "". Booleans become "True" or "False", so comparisons
        /// against "1" do not match them.
        /// </summary>
        private string getString(Dictionary<string, object> dict, string key)
        {
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return Convert.ToString(dict[key]);
                }
                catch { }
            }
            return "";
        }

        /// <summary>
        /// Returns the stored object unchanged, or null when it is missing.
        /// </summary>
        private object getObject(Dictionary<string, object> dict, string key)
        {
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null)
            {
                try
                {
                    return dict[key];
                }
                catch { }
            }
            return null;
        }

        private object[] getObjectList(Dictionary<string, object> dict, string key)
        {
            // A missing or non-array value gives a fresh empty array. A returned array is the
            // stored one, so changing its dictionaries changes the job's data.
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null && dict[key] is Object[])
            {
                try
                {
                    object[] tmpO = dict[key] as object[];
                    if (tmpO == null)
                    {
                        tmpO = new object[0];
                    }
                    return tmpO;
                }
                catch { }
            }
            return new object[0];
        }

        private Dictionary<string, object> getDict(Dictionary<string, object> dict, string key)
        {
            // A missing or non-dictionary value gives a fresh empty dictionary instead of null.
            // Writes into that empty dictionary do not reach the source.
            if (dict != null && key != null && dict.ContainsKey(key) && dict[key] != null && dict[key] is Dictionary<string, object>)
            {
                try
                {
                    Dictionary<string, object> tmpO = dict[key] as Dictionary<string, object>;
                    if (tmpO == null)
                    {
                        tmpO = new Dictionary<string, object>();
                    }
                    return tmpO;
                }
                catch { }
            }
            return new Dictionary<string, object>();
        }

    }
}
