-- Schema of the site database (SQL Server, T-SQL). The same script is applied to every company database,
-- the HL database (ConnectionString_HL) and the WX database (Util.WXDB).
-- Columns that the code adds itself at run time (IF NOT EXISTS ... syscolumns ... ALTER TABLE ADD) are left to the code.

-- Devices, people, commands
CREATE TABLE dbo.Machines (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, machine_sn varchar(50) NULL, MachineAlias nvarchar(100) NULL, MachineNumber nvarchar(50) NULL,
  Area varchar(50) NULL, AreaName nvarchar(100) NULL, devType int NULL, devTypeUse varchar(50) NULL, inout int NULL DEFAULT(0), InSchool int NULL, IP varchar(50) NULL,
  edition varchar(100) NULL, usercount int NULL, CNTTimes datetime NULL, Deleted int NOT NULL DEFAULT(0), PZNO varchar(50) NULL, EnableFk int NOT NULL DEFAULT(0),
  Power int NULL, FKZYAddress int NULL, ConnectType int NULL, ProduceKind int NULL, AUTODEL int NULL, ErrorDelay int NULL, Delay int NULL, ResLogDay int NULL,
  ResLogDelCount int NULL, ResLogCount int NULL, TransTimes nvarchar(100) NULL, TransInterval int NULL, TransFlag nvarchar(100) NULL, Realtime int NULL, Encrypt int NULL,
  UserStamp int NULL, TempStamp int NULL, webport int NULL, webport_bianface int NULL);
CREATE TABLE dbo.Machines_sn (machine_sn varchar(50) NOT NULL);
CREATE TABLE dbo.MachinesArea (ID int IDENTITY(1,1) NOT NULL, AreaNum varchar(50) NULL, AreaName nvarchar(100) NULL, deleted int NOT NULL DEFAULT(0));
CREATE TABLE dbo.MachinesProduct (ID int IDENTITY(1,1) NOT NULL, Name nvarchar(100) NULL);
CREATE TABLE dbo.MachinesPsPara (ID int IDENTITY(1,1) NOT NULL, Name nvarchar(100) NULL, url varchar(200) NULL, wsurl varchar(200) NULL, txfs int NULL, txfsgs int NULL,
  sbjl int NULL, gjglypsd varchar(50) NULL, glypsd varchar(50) NULL, mjjspsd varchar(50) NULL, htjc bit NULL, dbfz decimal(18,2) NULL, kzfz decimal(18,2) NULL,
  htfz decimal(18,2) NULL, chdfz decimal(18,2) NULL, zlfz decimal(18,2) NULL, Modifytime datetime NULL, Deleted bit NOT NULL DEFAULT(0), DeleteDate datetime NULL);
CREATE TABLE dbo.MachineYzList (ID int IDENTITY(1,1) NOT NULL, DeptID int NULL, MachineID int NULL, machine_sn varchar(50) NULL, CheckTime datetime NULL, Name nvarchar(100) NULL,
  Shenfenzheng varchar(36) NULL, inout int NULL, InSchool int NULL, EmpPhoto varchar(300) NULL, EmpPhotoNow varchar(300) NULL, JKM int NULL, CompareResult int NULL,
  AllowOpen bit NULL, IsBlack bit NULL, temperature decimal(9,2) NULL, YzType int NULL, region nvarchar(100) NULL, szAreaCode varchar(50) NULL, szVersion varchar(50) NULL,
  nucleicAcidTest nvarchar(50) NULL, nucleicAcidOrgan nvarchar(100) NULL, nucleicAcidTime datetime NULL, vaccineStatus nvarchar(50) NULL, guoKangCodeAddr nvarchar(100) NULL, guoKangCodeDate varchar(50) NULL);
CREATE TABLE dbo.EmpInfo (EmpId int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeptID int NULL, Gonghao varchar(50) NULL, Kaoqinhao varchar(50) NULL, Name nvarchar(100) NULL,
  Zhicheng nvarchar(50) NULL, PostID int NULL, Gangwei nvarchar(50) NULL, GWID int NULL, Shenfenzheng varchar(36) NULL, Xingbie nvarchar(10) NULL, Mingzu nvarchar(20) NULL,
  RuzhiRq varchar(10) NULL, LiZhiRq varchar(10) NULL, JiatingDz nvarchar(200) NULL, XianZhuDz nvarchar(200) NULL, IsBlack int NOT NULL DEFAULT(0), Status int NOT NULL DEFAULT(1),
  Memo nvarchar(200) NULL, AttCount int NULL, JobStatus int NULL, UpdateTime datetime NULL, OAUpdateTime datetime NULL, cardnumber varchar(200) NULL, cardnumber_dw varchar(50) NULL,
  ShoujiHaoma varchar(50) NULL, EmpPhotoNow varchar(300) NULL, M6 varchar(20) NULL, M7 varchar(20) NULL, M8 varchar(20) NULL, M9 varchar(20) NULL, M15 nvarchar(50) NULL,
  M19 nvarchar(50) NULL, M60 nvarchar(200) NULL, chepai_1 varchar(50) NULL, chepai_2 varchar(50) NULL, chepaitype varchar(50) NULL, DataID varchar(50) NULL, inout int NULL,
  lasttime datetime NULL, matchRule varchar(50) NULL, violation varchar(50) NULL, AIGroupID int NULL, ModifyTime datetime NULL DEFAULT(GETDATE()), editdate datetime NULL, FK bit NOT NULL DEFAULT(0), UP_GuID_WO varchar(50) NULL);
CREATE TABLE dbo.MachineEmp (machine_sn varchar(50) NULL, Kaoqinhao varchar(50) NULL, MacEmpName nvarchar(100) NULL, AddTime datetime NULL, IC varchar(50) NULL,
  IdCard varchar(36) NULL, DeptID int NULL, EmpID int NULL, isstate int NOT NULL DEFAULT(0), hasface int NOT NULL DEFAULT(-1), comid int NULL,
  face_template nvarchar(max) NULL);
CREATE TABLE dbo.MachineOperComm (ID int IDENTITY(1,1) NOT NULL, MachineID int NULL, machine_sn varchar(50) NULL, EmpID int NULL, EmpName nvarchar(100) NULL,
  kaoqinhao varchar(50) NULL, CommandNum int NULL, OperSing int NOT NULL DEFAULT(0), remark nvarchar(500) NULL, OperTime datetime NULL, CreaterTime datetime NULL DEFAULT(GETDATE()));
CREATE TABLE dbo.MachineUser (EmpId int NOT NULL, EmpCard varchar(50) NULL, Password varchar(50) NULL, MachineRight int NULL, yzfs int NULL, ModifyTime datetime NULL);
CREATE TABLE dbo.RsEmpPhoto (EmpID int NOT NULL, ByteData image NULL, ImageUrl varchar(200) NULL, ByteZJ image NULL, ImageZJUrl varchar(200) NULL, QRCode nvarchar(200) NULL,
  Random int NOT NULL DEFAULT(0), ModifyTime datetime NULL);
CREATE TABLE dbo.DeptInfo (DeptID int NOT NULL, DeptName nvarchar(100) NULL, ParentID int NULL, Deleted int NOT NULL DEFAULT(0), AIDGroupIDs varchar(200) NULL);
CREATE TABLE dbo.wmAcTime (ID int IDENTITY(1,1) NOT NULL, bTime1 datetime NULL, eTime1 datetime NULL, bTime2 datetime NULL, eTime2 datetime NULL, bTime3 datetime NULL, eTime3 datetime NULL);
CREATE TABLE dbo.wmMjDevice (ID int IDENTITY(1,1) NOT NULL, Area_bh varchar(50) NULL, DeviceName nvarchar(100) NULL, devType int NULL, MachineNumber int NULL,
  MachineAlias nvarchar(100) NULL, EnableFk int NOT NULL DEFAULT(0));
CREATE TABLE dbo.BackMachine (ID int IDENTITY(1,1) NOT NULL, MsyTypeID int NULL, MsyTypeName nvarchar(100) NULL, DeviceCode varchar(50) NULL, CreateTime datetime NULL,
  Content nvarchar(max) NULL, MsgId int NULL);
CREATE TABLE dbo.FaceBlacklist (ID int IDENTITY(1,1) NOT NULL, sn varchar(50) NULL, recog_time datetime NULL, photo varchar(300) NULL, DeptID int NULL);
CREATE TABLE dbo.SysLog (ID int IDENTITY(1,1) NOT NULL, Category varchar(20) NULL, UserID int NULL, UserName varchar(20) NULL, ClientIP varchar(20) NULL, ClientName varchar(40) NULL,
  Level varchar(20) NULL, LogDate datetime NULL, Message nvarchar(max) NULL, LogType varchar(100) NULL);
CREATE TABLE dbo.SysParam (SysType int NOT NULL, ParaName varchar(50) NOT NULL, ParaValue varchar(500) NULL, ParaValueNew varchar(500) NULL, Reserver varchar(200) NULL);
CREATE TABLE dbo.AllCategory (CategoryID int IDENTITY(1,1) NOT NULL, CategoryCode varchar(50) NOT NULL DEFAULT(''), CategoryName nvarchar(100) NOT NULL DEFAULT(''),
  GroupName varchar(50) NOT NULL DEFAULT(''), Remark nvarchar(200) NOT NULL DEFAULT(''), Deleted bit NOT NULL DEFAULT(0), Rank int NOT NULL DEFAULT(0),
  M1 varchar(100) NULL, M2 varchar(100) NULL, M3 varchar(100) NULL, M4 varchar(100) NULL, CLTotal int NOT NULL DEFAULT(0), ZCLTotal int NOT NULL DEFAULT(0),
  LCLTotal int NOT NULL DEFAULT(0));

-- Attendance and access records
CREATE TABLE dbo.KqJLLS_temp (BadgeNumber varchar(50) NULL, CheckTime datetime NULL, CheckType int NULL, NerifyCode varchar(20) NULL, MachineID int NULL, AreaID int NULL,
  machine_sn varchar(50) NULL, cardid varchar(50) NULL, door varchar(20) NULL, inout int NULL, DeptID int NULL, Sensorid varchar(20) NULL, flag int NULL, everyday int NULL);
CREATE TABLE dbo.KqJLLS (ID int IDENTITY(1,1) NOT NULL, BadgeNumber varchar(50) NULL, CheckTime datetime NULL, CheckType int NULL, NerifyCode varchar(20) NULL, MachineID int NULL,
  AreaID int NULL, machine_sn varchar(50) NULL, cardid varchar(50) NULL, door varchar(20) NULL, inout int NULL, DeptID int NULL, Sensorid varchar(20) NULL, flag int NULL, everyday int NULL);
CREATE TABLE dbo.KqJLLS1Days (ID int IDENTITY(1,1) NOT NULL, BadgeNumber varchar(50) NULL, CheckTime datetime NULL, CheckType int NULL, MachineID int NULL, AreaID int NULL,
  machine_sn varchar(50) NULL, inout int NULL, DeptID int NULL, everyday int NULL);
CREATE TABLE dbo.kqphotoes_temp (badgenumber varchar(50) NULL, checktime datetime NULL, photopath varchar(300) NULL, photoname varchar(250) NULL, machine_sn varchar(50) NULL,
  flag int NULL, webip varchar(50) NULL, DeptID int NULL);
CREATE TABLE dbo.kqphotoes (ID int IDENTITY(1,1) NOT NULL, badgenumber varchar(50) NULL, checktime datetime NULL, photopath varchar(300) NULL, photoname varchar(250) NULL,
  machine_sn varchar(50) NULL, flag int NULL, webip varchar(50) NULL, DeptID int NULL);
CREATE TABLE dbo.kqphotoes1Days (ID int IDENTITY(1,1) NOT NULL, badgenumber varchar(50) NULL, checktime datetime NULL, photopath varchar(300) NULL, photoname varchar(250) NULL,
  machine_sn varchar(50) NULL, flag int NULL, webip varchar(50) NULL, DeptID int NULL);
CREATE TABLE dbo.KqTemperature (ID int IDENTITY(1,1) NOT NULL, EmpID int NULL, MachineID int NULL, Area int NULL, Temperature decimal(9,2) NULL, checktime datetime NULL,
  photopath varchar(300) NULL, photoname varchar(250) NULL, EveryDay int NULL);
CREATE TABLE dbo.KqJiaQinList (ID int IDENTITY(1,1) NOT NULL, EmpID int NOT NULL, QjType nvarchar(50) NULL, BeginTime datetime NOT NULL, EndTime datetime NOT NULL, Memo nvarchar(200) NULL);
CREATE TABLE dbo.SSRoomKqJl (ID int IDENTITY(1,1) NOT NULL, badgenumber varchar(50) NULL, checktime datetime NULL, checktype int NULL, machine_sn varchar(50) NULL, machineID int NULL,
  AreaID int NULL, empid int NULL, inout int NULL);
CREATE TABLE dbo.MeetingAttenJL (ID int IDENTITY(1,1) NOT NULL, badgenumber varchar(50) NULL, checktime datetime NULL, checktype int NULL, machine_sn varchar(50) NULL, MachineID int NULL,
  AreaID int NULL, flag int NULL, inout int NULL, EmpID int NULL);
CREATE TABLE dbo.wmMjjl (ID int IDENTITY(1,1) NOT NULL, checktime datetime NULL, type int NULL, DevSN varchar(50) NULL, badgenumber varchar(50) NULL, FromTable varchar(50) NULL,
  EmpID int NULL, InOut int NULL);
CREATE TABLE dbo.FKEmpInOut (ID int IDENTITY(1,1) NOT NULL, Checktime datetime NULL, Photopath varchar(300) NULL, Photoname varchar(250) NULL, EveryDay int NULL, MachineID int NULL,
  inout int NULL, EmpID int NULL, Kaoqinhao varchar(50) NULL, addtime datetime NULL DEFAULT(GETDATE()), temperature decimal(9,2) NULL, JKM int NULL, recordInOrOut int NULL);
CREATE TABLE dbo.EmpDKLimit (ID int IDENTITY(1,1) NOT NULL, EmpID int NULL, Name varchar(100) NULL, MachineID int NULL, CheckTime datetime NULL, Flag bit NULL,
  ttsModContent varchar(200) NULL, displayModContent varchar(200) NULL, TType int NULL, TimeVal decimal(18,2) NULL, TimeNowVal decimal(18,2) NULL);
CREATE TABLE dbo.Zq_EmpElec (deviceNo varchar(50) NOT NULL, electric varchar(20) NULL, lowEleTime datetime NULL, islxsign varchar(20) NULL, inoutTimes int NULL);
CREATE TABLE dbo.wmMjHeimindan (Shenfenzheng varchar(36) NOT NULL, LastTime datetime NULL);

-- Parking
CREATE TABLE dbo.tb_iocar_dev (id int IDENTITY(1,1) NOT NULL, park_id varchar(50) NULL, lane_id varchar(50) NULL, cam_name varchar(36) NULL, cam_id varchar(50) NULL,
  cam_ip varchar(36) NULL, version varchar(50) NULL, remark varchar(100) NULL, produceType int NULL, connTime datetime NULL, token varchar(36) NULL,
  addtime datetime NULL DEFAULT(GETDATE()), deleted bit NOT NULL DEFAULT(0), deleteDate datetime NULL, DeptID int NULL);
CREATE TABLE dbo.tb_iocar_cmd (ID int IDENTITY(1,1) NOT NULL, MachineID int NULL, EmpID int NULL, EmpName nvarchar(100) NULL, CommandNum varchar(10) NULL, park_id int NULL,
  park_code varchar(50) NULL, cam_id varchar(50) NULL, Chepai varchar(50) NULL, Start_date datetime NULL, End_date datetime NULL, HasAdd bit NOT NULL DEFAULT(0),
  OperSing int NOT NULL DEFAULT(0), OperTime datetime NULL, remark nvarchar(500) NULL, DoType int NOT NULL DEFAULT(0));
CREATE TABLE dbo.tb_iocar_emp (EmpID int NOT NULL, ParkTypeIDS varchar(200) NULL, ParkTypeNames varchar(500) NULL, EndDate datetime NULL, Remark varchar(200) NULL,
  UpdateTime datetime NULL, Flag int NULL, XFTime datetime NULL);
CREATE TABLE dbo.tb_iocar_history (ID int NOT NULL DEFAULT(0), nodeName varchar(50) NULL, nodeflag varchar(50) NULL, nodeaddr varchar(50) NULL, CarPlate varchar(50) NULL,
  ioTime datetime NULL, ImgName varchar(500) NULL, ImgUrl varchar(500) NULL, DataID varchar(50) NULL, Name nvarchar(50) NULL, Gonghao varchar(50) NULL, EmpID int NULL, WebSerId varchar(50) NULL,
  car_color varchar(32) NULL, HasIn int NOT NULL DEFAULT(1), DeptID int NULL, vehicle_type varchar(32) NULL, plate_color varchar(32) NULL,
  is_whitelist int NOT NULL DEFAULT(1), isOnline bit NOT NULL DEFAULT(1), DevID int NULL);
CREATE TABLE dbo.t_carInOutBefore (ID int IDENTITY(1,1) NOT NULL, inID numeric(18,0) NULL, outID numeric(18,0) NULL, inIDStr varchar(36) NULL, outIDStr varchar(36) NULL,
  inLaneId varchar(50) NULL, outLaneId varchar(50) NULL, inTime datetime NULL, outTime datetime NULL, parkingId varchar(50) NULL, plateNumber varchar(50) NULL, token varchar(50) NULL,
  inImgUrl varchar(200) NULL, inPlateImgUrl varchar(200) NULL, outImgUrl varchar(200) NULL, outPlateImgUrl varchar(200) NULL, queryFeeUrl varchar(200) NULL,
  paySuccessUrl varchar(200) NULL, gateControlUrl varchar(200) NULL, queryFeeJson varchar(2000) NULL, paySuccessJson varchar(2000) NULL, gateControlJson varchar(2000) NULL,
  totalFee decimal(18,2) NULL, payFee decimal(18,2) NULL, payTime datetime NULL, order_id varchar(50) NULL, outer_order_id varchar(50) NULL, orderId_mitenix varchar(50) NULL,
  EmpID int NULL, Gonghao varchar(50) NULL, Name varchar(50) NULL, addtime1 datetime NULL, addtime2 datetime NULL, cam_id_in varchar(36) NULL, cam_id_out varchar(36) NULL,
  ledVoicBeforeJson varchar(2000) NULL, ledVoicAfterJson varchar(2000) NULL, jflxmin decimal(18,2) NULL, jfjrmin decimal(18,2) NULL, applayMF varchar(50) NULL, Sn varchar(36) NULL);
CREATE TABLE dbo.tb_iocar_minfee (ID int IDENTITY(1,1) NOT NULL, RecID int NULL, EmpID int NULL, plateNumber varchar(50) NULL, inTime datetime NULL, outTime datetime NULL,
  EveryDay datetime NULL, minTotal decimal(18,2) NULL, hasFee int NOT NULL DEFAULT(0), Sn varchar(36) NULL);
CREATE TABLE dbo.tb_ParkCarDetail (ID int IDENTITY(1,1) NOT NULL, park_id int NULL, intout int NULL, lasttime datetime NULL, Chepai varchar(50) NULL);
CREATE TABLE dbo.MjfSq_Info (ID int IDENTITY(1,1) NOT NULL, ChePai varchar(50) NULL, jcDate datetime NULL, ChuCDate datetime NULL, jiluZT int NULL);

-- Canteen
CREATE TABLE dbo.cyCard (id int IDENTITY(1,1) NOT NULL, empid int NULL, CardName varchar(50) NULL, KH int NULL, State int NOT NULL DEFAULT(0), YJ decimal(18,2) NULL,
  ssje decimal(18,2) NULL, zsje decimal(18,2) NULL, khje decimal(18,2) NULL, SXF decimal(18,2) NULL, YE decimal(18,2) NOT NULL DEFAULT(0), yj2 decimal(18,2) NULL,
  BZYE decimal(18,2) NOT NULL DEFAULT(0), CardLevel int NULL, FKDate datetime NULL, yxrq datetime NULL, LastJCTime datetime NULL, bzyxq datetime NULL, Glkh int NULL, Lsh int NULL,
  bak varchar(50) NULL, STid varchar(50) NULL);
CREATE TABLE dbo.cyCardClass (ClassNO varchar(20) NOT NULL, ClassName nvarchar(50) NULL, DayOnce int NOT NULL DEFAULT(0), MaxJeOnce decimal(18,2) NOT NULL DEFAULT(0),
  DayTotal decimal(18,2) NOT NULL DEFAULT(0), CardJeMin decimal(18,2) NOT NULL DEFAULT(0), CardJeMax decimal(18,2) NOT NULL DEFAULT(0), Xfjg int NULL, zk decimal(18,2) NULL,
  je1 decimal(18,2) NULL, je2 decimal(18,2) NULL, je3 decimal(18,2) NULL, je4 decimal(18,2) NULL, bzje decimal(18,2) NULL, wbyxjc bit NOT NULL DEFAULT(0),
  wbdkje decimal(18,2) NOT NULL DEFAULT(0), dje1 decimal(18,2) NOT NULL DEFAULT(0), dje2 decimal(18,2) NOT NULL DEFAULT(0), dje3 decimal(18,2) NOT NULL DEFAULT(0),
  dje4 decimal(18,2) NOT NULL DEFAULT(0), wbdkje1 decimal(18,2) NOT NULL DEFAULT(0), wbdkje2 decimal(18,2) NOT NULL DEFAULT(0), wbdkje3 decimal(18,2) NOT NULL DEFAULT(0),
  wbdkje4 decimal(18,2) NOT NULL DEFAULT(0), CCCSLimit1 int NOT NULL DEFAULT(0), CCCSLimit2 int NOT NULL DEFAULT(0), CCCSLimit3 int NOT NULL DEFAULT(0),
  CCCSLimit4 int NOT NULL DEFAULT(0), dje1Gs varchar(50) NULL, dje2Gs varchar(50) NULL, dje3Gs varchar(50) NULL, dje4Gs varchar(50) NULL);
CREATE TABLE dbo.cyBill (id int IDENTITY(1,1) NOT NULL, empid int NULL, CardName varchar(50) NULL, KH int NULL, jh int NULL, type int NULL, je decimal(18,2) NULL,
  ye decimal(18,2) NULL, rq datetime NULL, cc varchar(10) NULL, macStream int NULL, czyID int NULL, bak nvarchar(50) NULL, out_trade_id varchar(50) NULL);
CREATE TABLE dbo.cyBill1Days (id int IDENTITY(1,1) NOT NULL, empid int NULL, CardName varchar(50) NULL, cc varchar(10) NULL, jh int NULL, je decimal(18,2) NULL, type int NULL,
  rq datetime NULL, macStream int NULL, bcjcRq varchar(10) NULL, out_trade_id varchar(50) NULL);
CREATE TABLE dbo.cyBill_Mac (Id int IDENTITY(1,1) NOT NULL, type varchar(50) NULL, jyrq datetime NULL, ye decimal(18,2) NULL, payFee int NULL, MacID varchar(50) NULL,
  CardName varchar(50) NULL, macStream int NULL, aadtime datetime NULL, online bit NOT NULL DEFAULT(0));
CREATE TABLE dbo.cybcjl (ID int IDENTITY(1,1) NOT NULL, empid int NULL, bbjl int NULL, ccid varchar(20) NULL, bcrq varchar(10) NULL);
CREATE TABLE dbo.CyBcForDept (ID int IDENTITY(1,1) NOT NULL, DeptID int NULL, bcrq varchar(10) NULL, C001 int NOT NULL DEFAULT(0), C002 int NOT NULL DEFAULT(0),
  C003 int NOT NULL DEFAULT(0), C004 int NOT NULL DEFAULT(0));
CREATE TABLE dbo.cyBZ (ID int IDENTITY(1,1) NOT NULL, EmpID int NULL, CardName varchar(50) NULL, bzje decimal(18,2) NULL, czrq datetime NULL);
CREATE TABLE dbo.cyCZ (ID int IDENTITY(1,1) NOT NULL, EmpID int NULL, CardName varchar(50) NULL, JyType int NULL, je decimal(18,2) NULL, JyRQ datetime NULL, czyID int NULL);
CREATE TABLE dbo.cyCanCi (XH varchar(10) NOT NULL, CCName nvarchar(50) NULL, BeginTime varchar(8) NULL, EndTime varchar(8) NULL, AutoDE decimal(18,2) NULL, bak nvarchar(50) NULL,
  wbyxjc bit NOT NULL DEFAULT(0), wbdkje decimal(18,2) NULL, bcBeginTime varchar(8) NULL, bcEndTime varchar(8) NULL, bcje decimal(18,2) NULL, bccs int NULL, bctqfz int NULL,
  bcyxkc bit NOT NULL DEFAULT(0), BcEnable bit NOT NULL DEFAULT(0));
CREATE TABLE dbo.cyDEVICE (JH int NOT NULL, MacID int NULL, DeviceNO varchar(50) NULL, PZNO varchar(50) NULL, DevType varchar(20) NULL, XH varchar(20) NULL, DevState int NULL,
  DNS varchar(50) NULL, IP varchar(50) NULL, Port int NULL, CardClass int NULL, IsBusy int NULL, PauseUse bit NOT NULL DEFAULT(0), AutoDE bit NOT NULL DEFAULT(0),
  bak varchar(50) NULL, XiaoCan bit NOT NULL DEFAULT(0), sbyt int NULL, xh2 varchar(20) NULL, yxClass varchar(50) NULL);
CREATE TABLE dbo.cyQiYu (QyNO varchar(50) NOT NULL, JgNO varchar(50) NULL, QyName nvarchar(100) NULL);
CREATE TABLE dbo.cyJG (Jgbh varchar(50) NOT NULL, JgName nvarchar(100) NULL);
CREATE TABLE dbo.cyDiancan (Id int IDENTITY(1,1) NOT NULL, UserId int NULL, Riqi datetime NULL, TcId int NULL, Yukou decimal(18,2) NULL, BZYukou decimal(18,2) NULL,
  Fenshu int NULL, Yiling int NOT NULL DEFAULT(0), LingyongRiqi datetime NULL, DeviceNo varchar(50) NULL);
CREATE TABLE dbo.CYTaocan (Id int IDENTITY(1,1) NOT NULL, Shitang varchar(50) NULL, Canci varchar(10) NULL, Tcdm varchar(50) NULL, Tcmc nvarchar(100) NULL, Jiage decimal(18,2) NULL);
CREATE TABLE dbo.CYTaocanKu (Id int IDENTITY(1,1) NOT NULL, Tcdm varchar(50) NULL, Tcmc nvarchar(100) NULL, Beizhu nvarchar(200) NULL, Jiage decimal(18,2) NULL,
  Yukou decimal(18,2) NULL, ImgUrl varchar(300) NULL, Enabled bit NOT NULL DEFAULT(1), OpTime datetime NULL, OpUser nvarchar(50) NULL);
CREATE TABLE dbo.cyFaceFeeRule (ID int IDENTITY(1,1) NOT NULL, Name nvarchar(100) NULL, title nvarchar(100) NULL, disp_holding int NULL, repeat_face_time int NULL, free_card int NULL,
  qrcode_passtime int NULL, admin_id varchar(50) NULL, admin_card varchar(50) NULL, admin_pwd varchar(50) NULL, off_line_consum_enable bit NULL, face_pay_enable bit NULL,
  cloud_card_enable bit NULL, card_enable bit NULL, wx_enable bit NULL, zfb_enable bit NULL, restart_type bit NULL, live_test bit NULL, qrcode_switch bit NULL, pot_test bit NULL,
  qr_code_pass bit NULL, restart_time varchar(20) NULL, groups varchar(500) NULL, groupNameS nvarchar(500) NULL, enable_consume_password int NULL,
  realtime_to_offline_out_time int NULL, consume_communication_out_time int NULL, sys_dormancy_time int NULL, depth_perception int NULL, CCLimit1 int NULL, CCLimit2 int NULL,
  CCLimit3 int NULL, CCLimit4 int NULL, CCXFTye1 int NULL, CCXFTye2 int NULL, CCXFTye3 int NULL, CCXFTye4 int NULL, consume_type int NULL, cosine_default decimal(18,2) NULL,
  CCDE1 decimal(18,2) NULL, CCDE2 decimal(18,2) NULL, CCDE3 decimal(18,2) NULL, CCDE4 decimal(18,2) NULL, fix_money decimal(18,2) NULL, per_maxconsume decimal(18,2) NULL,
  Modifytime datetime NULL, Deleted bit NOT NULL DEFAULT(0), DeleteDate datetime NULL);
CREATE TABLE dbo.cyMacEmp (ID int IDENTITY(1,1) NOT NULL, MachineID int NULL, EmpID int NULL, EmpName nvarchar(100) NULL, CommandNum int NULL, machine_sn varchar(50) NULL,
  kaoqinhao varchar(50) NULL, OperSing int NOT NULL DEFAULT(0), OperTime datetime NULL, remark nvarchar(500) NULL);
CREATE TABLE dbo.cyWeigh (ID int IDENTITY(1,1) NOT NULL, EmpID int NULL, Weigh decimal(5,2) NULL, Rq datetime NULL, AddTime datetime NULL);

-- Visitors, AI, elevators, misc
CREATE TABLE dbo.FKInfo (EmpID int IDENTITY(1,1) NOT NULL, Kaoqinhao varchar(50) NULL, FKYXkssj datetime NULL, FKYXjssj datetime NULL, SFZHM varchar(36) NULL, Name nvarchar(100) NULL,
  enable int NOT NULL DEFAULT(0), cardnumber varchar(50) NULL, isOk bit NOT NULL DEFAULT(0), FKCQ nvarchar(100) NULL, isSuiCong int NULL, status int NULL,
  FKZYAddressIDS varchar(200) NULL, FKZYAddress nvarchar(200) NULL);
CREATE TABLE dbo.FKUserDetail (EmpID int IDENTITY(1,1) NOT NULL, Name varchar(100) NULL, Shenfenzheng varchar(36) NULL, IsBlack bit NOT NULL DEFAULT(0), ImageZJUrl varchar(300) NULL,
  ImageUrl varchar(300) NULL, Remark varchar(200) NULL, AddTime datetime NULL, HasDeal bit NOT NULL DEFAULT(0));
CREATE TABLE dbo.AIAlarm (ID int IDENTITY(1,1) NOT NULL, DataID varchar(50) NULL, MachineID int NULL, DeptID int NULL, CheckTime datetime NULL, AlarmType varchar(100) NULL,
  AlarmPicture1 varchar(350) NULL, AlarmPicture2 varchar(350) NULL);
CREATE TABLE dbo.AISnapRec (ID int IDENTITY(1,1) NOT NULL, DeptID int NULL, EmpId int NULL, Name nvarchar(100) NULL, CheckTime datetime NULL, ValidStatus int NULL,
  Shenfenzheng varchar(36) NULL, MachineID int NULL, AreaID int NULL, addtime datetime NULL, temperature decimal(9,2) NULL, photoname varchar(250) NULL, photopath varchar(300) NULL,
  SourceTable varchar(50) NULL);
CREATE TABLE dbo.AIGroup (ID int IDENTITY(1,1) NOT NULL, Name nvarchar(100) NULL);
CREATE TABLE dbo.AIGroupList (ID int IDENTITY(1,1) NOT NULL, HeadID int NULL, AreaID int NULL);
CREATE TABLE dbo.BroDev (ID int IDENTITY(1,1) NOT NULL, deviceId varchar(50) NULL, AIMacIDS varchar(500) NULL, token varchar(100) NULL, volume int NULL);
CREATE TABLE dbo.BroDevTask (ID int IDENTITY(1,1) NOT NULL, taskType nvarchar(50) NULL, srcId varchar(50) NULL, deviceId varchar(50) NULL, txtInfo varchar(200) NULL, volume int NULL,
  palyerType int NULL, palyerCount int NULL, token varchar(100) NULL, sourceTable varchar(50) NULL, sourceID int NULL, createID int NULL, addtime datetime NULL);
CREATE TABLE dbo.TK_Mac (ID int IDENTITY(1,1) NOT NULL, Code nvarchar(50) NULL, Name nvarchar(50) NULL, IP nvarchar(50) NULL, Port int NULL, MachineID int NULL, Floors int NULL,
  Remark nvarchar(50) NULL);
CREATE TABLE dbo.TK_MacCmd (ID int IDENTITY(1,1) NOT NULL, Remark varchar(100) NULL, CreaterName varchar(50) NULL, EmpID int NULL, MacID int NULL, CommandNum varchar(10) NULL,
  CommandName varchar(50) NULL, CreaterID int NULL, CreaterTime datetime NULL, OperTime datetime NULL, OperSing int NOT NULL DEFAULT(0));
CREATE TABLE dbo.aaar (guidd varchar(50) NULL);

-- CountriesFace integration
CREATE TABLE dbo.UserInformation (ID int IDENTITY(1,1) NOT NULL, Account varchar(50) NULL, Password varchar(50) NULL, Token varchar(200) NULL, CompanyId int NULL,
  CompanyCode varchar(50) NULL, DeleteState int NOT NULL DEFAULT(0), UserType int NULL);
CREATE TABLE dbo.Device (ID int IDENTITY(1,1) NOT NULL, DeviceName nvarchar(100) NULL, DeviceNumber varchar(50) NULL, DeviceAreaName nvarchar(100) NULL, CompanyId int NULL,
  CompanyCode varchar(50) NULL, DeleteState int NOT NULL DEFAULT(0), DevicState int NULL, DeleteFlag int NOT NULL DEFAULT(0), AccessTime datetime NULL);
CREATE TABLE dbo.ProjectInformation (ID int IDENTITY(1,1) NOT NULL, HttpUrl varchar(200) NULL, UnregisteredUrl varchar(200) NULL);
CREATE TABLE dbo.ProjectUser (ID int IDENTITY(1,1) NOT NULL, CompanyCode varchar(50) NULL, AddTime datetime NULL, Name nvarchar(100) NULL, Ic varchar(50) NULL, IdCard varchar(36) NULL,
  UserID varchar(50) NULL, UserType int NULL, PhotoPath varchar(300) NULL, Account varchar(50) NULL, DeviceNumber varchar(50) NULL, UpdateTime datetime NULL);
CREATE TABLE dbo.UserRecord (ID int IDENTITY(1,1) NOT NULL, CmdType int NULL, JsonText nvarchar(max) NULL, DeviceNumber varchar(50) NULL, AddTime datetime NULL, TaskID varchar(50) NULL,
  Account varchar(50) NULL, State int NOT NULL DEFAULT(0));
CREATE TABLE dbo.DevicRecord (ID int IDENTITY(1,1) NOT NULL, CmdType int NULL, JsonText nvarchar(max) NULL, DeviceNumber varchar(50) NULL, AddTime datetime NULL, TaskID varchar(50) NULL,
  State int NOT NULL DEFAULT(0));
CREATE TABLE dbo.ExecutiveCondition (ID int IDENTITY(1,1) NOT NULL, CmdType int NULL, DeviceNumber varchar(50) NULL, AddTime datetime NULL, TaskID varchar(50) NULL, Account varchar(50) NULL);

-- Platform
CREATE TABLE dbo.Enterprise (ID int IDENTITY(1,1) NOT NULL, Code varchar(50) NULL, DBName varchar(100) NULL, Memo nvarchar(200) NULL, Status int NOT NULL DEFAULT(1),
  RegDate datetime NULL, EndDate datetime NULL);

-- Every company database's devices with the database name (this database; a cloud site adds its company databases with UNION ALL).
CREATE VIEW dbo.vv_machines AS SELECT DB_NAME() AS [db_name], m.* FROM dbo.Machines m;
CREATE VIEW dbo.vv_tb_iocar_dev AS SELECT DB_NAME() AS [db_name], d.*, 115 AS devType FROM dbo.tb_iocar_dev d;

-- Splits a delimited list: select short_str from dbo.split(@str, ',')
CREATE FUNCTION dbo.split(@str varchar(max), @sep varchar(10)) RETURNS @t TABLE (short_str varchar(200))
AS
BEGIN
  DECLARE @i int
  SET @str = @str + @sep
  WHILE CHARINDEX(@sep, @str) > 0
  BEGIN
    SET @i = CHARINDEX(@sep, @str)
    INSERT INTO @t (short_str) VALUES (LEFT(@str, @i - 1))
    SET @str = SUBSTRING(@str, @i + LEN(@sep), LEN(@str))
  END
  RETURN
END;

-- Checks one canteen transaction. @Result: 0 ok, 1 insufficient balance, 2 card lost, 3 card cancelled/unknown,
-- 4 single-charge limit, 5 daily amount limit, 6 count limit, 7 minimum balance, 8 duplicate, 9 outside meal period,
-- 11 repeat top-up within 5 min, 12 repeat subsidy within 5 min.
-- @type: 1, 2 consume; 3, 5 top-up; 4 subsidy.
CREATE PROCEDURE dbo.P_CyBillSm_Valid @CardName varchar(50), @Fee decimal(18,2), @MacID varchar(50), @czyID int, @type int, @jyrq datetime,
  @PayType int = 0, @macStream int = 0, @Result int OUTPUT
AS
BEGIN
  DECLARE @empid int, @state int, @ye decimal(18,2), @bzye decimal(18,2), @cls int, @cc varchar(10), @jh int, @n int, @sum decimal(18,2)
  DECLARE @maxOnce decimal(18,2), @dayTotal decimal(18,2), @dayOnce int, @jeMin decimal(18,2)
  SET @Result = 0
  SELECT TOP 1 @empid = empid, @state = State, @ye = ISNULL(YE, 0), @bzye = ISNULL(BZYE, 0), @cls = CardLevel FROM dbo.cyCard WHERE CardName = @CardName ORDER BY State
  IF @empid IS NULL BEGIN SET @Result = 3 RETURN END
  IF @state = 2 BEGIN SET @Result = 2 RETURN END
  IF @state <> 0 BEGIN SET @Result = 3 RETURN END
  IF @type IN (3, 5)
  BEGIN
    IF EXISTS (SELECT 8 FROM dbo.cyCZ WHERE EmpID = @empid AND JyType = @type AND DATEDIFF(MINUTE, JyRQ, @jyrq) <= 5) SET @Result = 11
    RETURN
  END
  IF @type = 4
  BEGIN
    IF EXISTS (SELECT 8 FROM dbo.cyBZ WHERE EmpID = @empid AND DATEDIFF(MINUTE, czrq, @jyrq) <= 5) SET @Result = 12
    RETURN
  END
  SELECT TOP 1 @cc = XH FROM dbo.cyCanCi WHERE CONVERT(VARCHAR(5), @jyrq, 108) >= BeginTime AND CONVERT(VARCHAR(5), @jyrq, 108) <= EndTime
  IF @cc IS NULL BEGIN SET @Result = 9 RETURN END
  SELECT TOP 1 @jh = JH FROM dbo.cyDEVICE WHERE bak = @MacID
  IF @macStream > 0 AND EXISTS (SELECT 8 FROM dbo.cyBill1Days WHERE empid = @empid AND macStream = @macStream AND ISNULL(jh, 0) = ISNULL(@jh, 0) AND type = 6)
  BEGIN SET @Result = 8 RETURN END
  IF @ye + @bzye < @Fee BEGIN SET @Result = 1 RETURN END
  SELECT @maxOnce = MaxJeOnce, @dayTotal = DayTotal, @dayOnce = DayOnce, @jeMin = CardJeMin FROM dbo.cyCardClass WHERE ClassNO = @cls
  IF ISNULL(@maxOnce, 0) > 0 AND @Fee > @maxOnce BEGIN SET @Result = 4 RETURN END
  SELECT @sum = ISNULL(SUM(je), 0), @n = COUNT(1) FROM dbo.cyBill1Days WHERE empid = @empid AND type = 6 AND CONVERT(VARCHAR(10), rq, 120) = CONVERT(VARCHAR(10), @jyrq, 120)
  IF ISNULL(@dayTotal, 0) > 0 AND @sum + @Fee > @dayTotal BEGIN SET @Result = 5 RETURN END
  SELECT @n = COUNT(1) FROM dbo.cyBill1Days WHERE empid = @empid AND type = 6 AND cc = @cc AND CONVERT(VARCHAR(10), rq, 120) = CONVERT(VARCHAR(10), @jyrq, 120)
  IF ISNULL(@dayOnce, 0) > 0 AND @n >= @dayOnce BEGIN SET @Result = 6 RETURN END
  IF ISNULL(@jeMin, 0) > 0 AND @ye + @bzye - @Fee < @jeMin BEGIN SET @Result = 7 RETURN END
END;

-- Checks, then books one canteen transaction: consume takes the subsidy balance first, then the cash balance.
CREATE PROCEDURE dbo.P_CyBillSm @CardName varchar(50), @Fee decimal(18,2), @MacID varchar(50), @czyID int, @type int, @jyrq datetime,
  @PayType int = 0, @macStream int = 0, @Result int OUTPUT, @bak varchar(50) = '', @out_trade_id varchar(50) = ''
AS
BEGIN
  DECLARE @empid int, @kh int, @bzye decimal(18,2), @fromBz decimal(18,2), @cc varchar(10), @jh int
  EXEC dbo.P_CyBillSm_Valid @CardName = @CardName, @Fee = @Fee, @MacID = @MacID, @czyID = @czyID, @type = @type, @jyrq = @jyrq, @PayType = @PayType, @macStream = @macStream, @Result = @Result OUTPUT
  IF @Result <> 0 RETURN
  SELECT TOP 1 @empid = empid, @kh = KH, @bzye = ISNULL(BZYE, 0) FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
  SELECT TOP 1 @jh = JH FROM dbo.cyDEVICE WHERE bak = @MacID
  IF @type IN (3, 5)
  BEGIN
    UPDATE dbo.cyCard SET YE = YE + @Fee WHERE CardName = @CardName AND State = 0
    INSERT INTO dbo.cyCZ (EmpID, CardName, JyType, je, JyRQ, czyID) VALUES (@empid, @CardName, @type, @Fee, @jyrq, @czyID)
    INSERT INTO dbo.cyBill (empid, CardName, KH, jh, type, je, ye, rq, macStream, czyID, bak) SELECT empid, CardName, KH, @jh, 2, @Fee, YE, @jyrq, @macStream, @czyID, @bak FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
    RETURN
  END
  IF @type = 4
  BEGIN
    UPDATE dbo.cyCard SET BZYE = BZYE + @Fee WHERE CardName = @CardName AND State = 0
    INSERT INTO dbo.cyBZ (EmpID, CardName, bzje, czrq) VALUES (@empid, @CardName, @Fee, @jyrq)
    INSERT INTO dbo.cyBill (empid, CardName, KH, jh, type, je, ye, rq, macStream, czyID, bak) SELECT empid, CardName, KH, @jh, 8, @Fee, YE, @jyrq, @macStream, @czyID, @bak FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
    RETURN
  END
  SELECT TOP 1 @cc = XH FROM dbo.cyCanCi WHERE CONVERT(VARCHAR(5), @jyrq, 108) >= BeginTime AND CONVERT(VARCHAR(5), @jyrq, 108) <= EndTime
  SET @fromBz = @Fee
  IF @bzye < @Fee SET @fromBz = @bzye
  UPDATE dbo.cyCard SET BZYE = BZYE - @fromBz, YE = YE - (@Fee - @fromBz), LastJCTime = @jyrq WHERE CardName = @CardName AND State = 0
  INSERT INTO dbo.cyBill (empid, CardName, KH, jh, type, je, ye, rq, cc, macStream, czyID, bak, out_trade_id) SELECT empid, CardName, KH, @jh, 6, @Fee, YE, @jyrq, @cc, @macStream, @czyID, @bak, @out_trade_id FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
  INSERT INTO dbo.cyBill1Days (empid, CardName, cc, jh, je, type, rq, macStream, out_trade_id, bcjcRq) VALUES (@empid, @CardName, @cc, @jh, @Fee, 6, @jyrq, @macStream, @out_trade_id, CONVERT(VARCHAR(10), @jyrq, 120))
END;

-- The callback variant (no @PayType): same checks and booking.
CREATE PROCEDURE dbo.P_CyBill @CardName varchar(50), @Fee decimal(18,2), @MacID varchar(50), @czyID int, @type int, @jyrq datetime,
  @macStream int = 0, @Result int OUTPUT, @bak varchar(50) = ''
AS
BEGIN
  EXEC dbo.P_CyBillSm @CardName = @CardName, @Fee = @Fee, @MacID = @MacID, @czyID = @czyID, @type = @type, @jyrq = @jyrq, @PayType = 0, @macStream = @macStream, @Result = @Result OUTPUT, @bak = @bak
END;

-- Leave reminder: a person on leave at @Now is let through with a voice and display text naming the leave.
CREATE PROCEDURE dbo.P_CallBackQJ @EmpId int, @ttsModContent varchar(500) OUTPUT, @displayModContent varchar(500) OUTPUT, @open bit OUTPUT, @Now datetime
AS
BEGIN
  DECLARE @qj nvarchar(50)
  SET @open = 1
  SET @ttsModContent = ''
  SET @displayModContent = ''
  SELECT TOP 1 @qj = ISNULL(QjType, N'请假') FROM dbo.KqJiaQinList WHERE EmpID = @EmpId AND BeginTime <= @Now AND EndTime >= @Now ORDER BY BeginTime DESC
  IF @qj IS NOT NULL
  BEGIN
    SET @ttsModContent = @qj + N'中'
    SET @displayModContent = N'您今天' + @qj + N'，请注意'
  END
END;

-- Moves attendance records from the staging table into the final and the recent-days tables.
CREATE PROCEDURE dbo.P_KqJLDeal
AS
BEGIN
  INSERT INTO dbo.KqJLLS (BadgeNumber, CheckTime, CheckType, NerifyCode, MachineID, AreaID, machine_sn, cardid, door, inout, DeptID, Sensorid, flag, everyday)
    SELECT BadgeNumber, CheckTime, CheckType, NerifyCode, MachineID, AreaID, machine_sn, cardid, door, inout, DeptID, Sensorid, flag, everyday FROM dbo.KqJLLS_temp
  INSERT INTO dbo.KqJLLS1Days (BadgeNumber, CheckTime, CheckType, MachineID, AreaID, machine_sn, inout, DeptID, everyday)
    SELECT BadgeNumber, CheckTime, CheckType, MachineID, AreaID, machine_sn, inout, DeptID, everyday FROM dbo.KqJLLS_temp
  DELETE FROM dbo.KqJLLS_temp
  DELETE FROM dbo.KqJLLS1Days WHERE CheckTime < GETDATE() - 1
END;

-- Moves attendance photos from the staging table into the final and the recent-days tables.
CREATE PROCEDURE dbo.P_KqPhotoesDeal
AS
BEGIN
  INSERT INTO dbo.kqphotoes (badgenumber, checktime, photopath, photoname, machine_sn, flag, webip, DeptID)
    SELECT badgenumber, checktime, photopath, photoname, machine_sn, flag, webip, DeptID FROM dbo.kqphotoes_temp
  INSERT INTO dbo.kqphotoes1Days (badgenumber, checktime, photopath, photoname, machine_sn, flag, webip, DeptID)
    SELECT badgenumber, checktime, photopath, photoname, machine_sn, flag, webip, DeptID FROM dbo.kqphotoes_temp
  DELETE FROM dbo.kqphotoes_temp
  DELETE FROM dbo.kqphotoes1Days WHERE checktime < GETDATE() - 1
END;
