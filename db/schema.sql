-- db/schema.sql: the tables and views that the DAL's SQL (src/**/*.cs) reads and writes, in plain T-SQL for SQL Server.
-- One site or enterprise database holds all of them. Columns that the start-up checks (IniSql in src/cache.cs and src/ElveDor/Mac.cs) add are left out so those checks still have work to do.
-- The function dbo.split and the procedures P_CyBill, P_CyBillSm and P_CyBillSm_Valid stand at the end. master.dbo.spt_values is SQL Server's own.

-- Machines: cache.cs, GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs, WelleTra/cyDevCmd.cs, HL/FKJKM.cs
-- FeeRuleID and MacYzfs are also added by IniSql (cache.cs) but stay here, because vv_machines reads them in modes 3/4, where IniSql runs only after the view query.
CREATE TABLE dbo.Machines (
    ID int NOT NULL PRIMARY KEY,
    machine_sn varchar(50),
    MachineAlias varchar(100),
    Area varchar(50),
    AreaName varchar(100),
    devType int,
    devTypeUse varchar(20),
    inout int,
    PZNO varchar(50),
    EnableFk int,
    Deleted bit,
    CNTTimes datetime,
    edition varchar(100),
    usercount int,
    ip varchar(50),
    FeeRuleID int NOT NULL DEFAULT (-99),
    MacYzfs int NOT NULL DEFAULT (-1)
)
GO

-- Machines_sn: cache.cs
CREATE TABLE dbo.Machines_sn (
    machine_sn nvarchar(50) NOT NULL
)
GO

-- Enterprise: cache.cs, ElveDor/Mac.cs
CREATE TABLE dbo.Enterprise (
    Code varchar(50),
    DBName nvarchar(128)
)
GO

-- MachineOperComm: GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs, cache.cs
-- IniSql (cache.cs) adds TimeID.
CREATE TABLE dbo.MachineOperComm (
    ID int IDENTITY(1,1) PRIMARY KEY,
    MachineID int,
    machine_sn varchar(50),
    EmpID int,
    EmpName varchar(100),
    kaoqinhao varchar(50),
    CommandNum int,
    OperSing int,
    remark varchar(1000),
    OperTime datetime
)
GO

-- EmpInfo: GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs, cache.cs, RsEmpPhoto.cs, FKUserDetail.cs, tb_iocar_emp.cs, ElveDor/Mac.cs, ElveDor/GetCmd.cs, ElveDor/GetCmdAI.cs, PkModel/GetCmd.cs, WelleTra/cyCard.cs, WelleTra/cyDevCmd.cs
-- FK is also added by IniSql (cache.cs, modes 2-4) but stays here, because the parking queries (ElveDor, PkModel) read it in every mode and never run that IniSql.
CREATE TABLE dbo.EmpInfo (
    EmpID int NOT NULL PRIMARY KEY,
    DeptID int,
    Name varchar(100),
    Kaoqinhao varchar(20),
    Gonghao varchar(50),
    Shenfenzheng varchar(36),
    cardnumber varchar(200),
    Status int,
    ShoujiHaoma varchar(50),
    EmpPhotoNow varchar(300),
    RuzhiRq varchar(10),
    LiZhiRq varchar(10),
    Gangwei varchar(100),
    UP_GuID_WO varchar(50),
    matchRule varchar(50),
    violation varchar(50),
    AIGroupID int,
    DataID varchar(50),
    chepai_1 varchar(20),
    chepai_2 varchar(20),
    chepaitype varchar(20),
    editdate datetime,
    modifytime datetime,
    FK bit NOT NULL DEFAULT (0)
)
GO

-- MachineUser: GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs, WelleTra/cyDevCmd.cs
CREATE TABLE dbo.MachineUser (
    EmpID int NOT NULL PRIMARY KEY,
    EmpCard varchar(50),
    Password varchar(50),
    MachineRight int,
    yzfs int
)
GO

-- RsEmpPhoto: RsEmpPhoto.cs, GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs, WelleTra/cyDevCmd.cs
CREATE TABLE dbo.RsEmpPhoto (
    EmpID int NOT NULL PRIMARY KEY,
    ByteData image,
    ImageUrl varchar(200),
    ByteZJ image,
    ImageZJUrl varchar(200),
    QRCode nvarchar(200),
    Random int,
    modifytime datetime
)
GO

-- wmAcTime: GetRequest.cs, FaceLock/GetRequest.cs, MegVii/GetRequest.cs, Yzt/GetRequest.cs, torvoZa/GetRequest.cs
CREATE TABLE dbo.wmAcTime (
    ID int NOT NULL PRIMARY KEY,
    bTime1 datetime,
    eTime1 datetime,
    bTime2 datetime,
    eTime2 datetime,
    bTime3 datetime,
    eTime3 datetime
)
GO

-- FaceBlacklist: GetRequest.cs
CREATE TABLE dbo.FaceBlacklist (
    sn varchar(50),
    recog_time datetime,
    photo varchar(300),
    DeptID int
)
GO

-- MachinesPsPara: EmpBaseInfo.cs
CREATE TABLE dbo.MachinesPsPara (
    ID int NOT NULL PRIMARY KEY,
    Name varchar(100),
    url varchar(200),
    wsurl varchar(200),
    txfs int,
    txfsgs int,
    sbjl int,
    gjglypsd varchar(50),
    glypsd varchar(50),
    mjjspsd varchar(50),
    htjc bit,
    dbfz decimal(18,2),
    kzfz decimal(18,2),
    htfz decimal(18,2),
    chdfz decimal(18,2),
    zlfz decimal(18,2),
    Modifytime datetime,
    Deleted bit,
    DeleteDate datetime
)
GO

-- MachineYzList: MachineYzList.cs, cache.cs
-- IniSql (cache.cs) adds EmpID.
CREATE TABLE dbo.MachineYzList (
    ID int IDENTITY(1,1) PRIMARY KEY,
    EmpPhoto varchar(500),
    EmpPhotoNow varchar(500),
    JKM int,
    CompareResult int,
    AllowOpen bit,
    DeptID int,
    MachineID int,
    machine_sn varchar(50),
    CheckTime datetime,
    Name varchar(100),
    Shenfenzheng varchar(36),
    inout int,
    InSchool int,
    YzType int,
    temperature decimal(18,2),
    IsBlack bit,
    region varchar(20),
    szAreaCode varchar(20),
    szVersion varchar(50),
    nucleicAcidTest varchar(20),
    nucleicAcidOrgan varchar(200),
    nucleicAcidTime datetime,
    vaccineStatus varchar(50),
    guoKangCodeAddr varchar(200),
    guoKangCodeDate varchar(200)
)
GO

-- MachineEmpJKM: MachineEmpJKM.cs
CREATE TABLE dbo.MachineEmpJKM (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Shenfenzheng varchar(36),
    JKCode varchar(500),
    EveryDay int,
    PostJB varchar(max),
    Response varchar(4000),
    SourceType int,
    AddTime datetime DEFAULT (getdate())
)
GO

-- MachineEmp: torvoZa/GetRequest.cs, cache.cs
-- IniSql (cache.cs) adds hasface, comid, face_template.
CREATE TABLE dbo.MachineEmp (
    machine_sn varchar(50),
    Kaoqinhao varchar(50),
    MacEmpName varchar(100),
    AddTime datetime,
    IC varchar(50),
    IdCard varchar(36),
    DeptID int
)
GO

-- KqJLLS: cache.cs
-- IniSql (cache.cs) adds temperature, photoname, photopath.
CREATE TABLE dbo.KqJLLS (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- KqJLLS1Days: cache.cs
-- IniSql (cache.cs) adds temperature.
CREATE TABLE dbo.KqJLLS1Days (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- KqJLLS_temp: cache.cs
-- IniSql (cache.cs) adds temperature, photoname, photopath, comid.
CREATE TABLE dbo.KqJLLS_temp (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- kqphotoes: cache.cs
-- IniSql (cache.cs) adds temperature.
CREATE TABLE dbo.kqphotoes (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- kqphotoes_temp: cache.cs
-- IniSql (cache.cs) adds temperature.
CREATE TABLE dbo.kqphotoes_temp (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- kqphotoes1Days: cache.cs
-- IniSql (cache.cs) adds temperature.
CREATE TABLE dbo.kqphotoes1Days (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

-- wmMjDevice: cache.cs
CREATE TABLE dbo.wmMjDevice (
    ID int NOT NULL PRIMARY KEY,
    Area_bh varchar(50),
    DeviceName varchar(100),
    devType int,
    MachineNumber int,
    MachineAlias varchar(100),
    EnableFk int
)
GO

-- wmMjHeimindan: wmMjHeimindan.cs
CREATE TABLE dbo.wmMjHeimindan (
    Shenfenzheng varchar(36),
    LastTime datetime,
    inout int
)
GO

-- SysLog: AccessLog.cs
CREATE TABLE dbo.SysLog (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Category varchar(20),
    UserID int,
    UserName varchar(20),
    ClientIP varchar(20),
    ClientName varchar(40),
    Level varchar(20),
    LogDate datetime,
    Message nvarchar(max),
    LogType varchar(100)
)
GO

-- FKEmpInOut: FKEmpInOut.cs
CREATE TABLE dbo.FKEmpInOut (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Checktime datetime,
    Photopath varchar(300),
    Photoname varchar(250),
    EveryDay int,
    MachineID int,
    inout int,
    EmpID int,
    Kaoqinhao varchar(50),
    addtime datetime,
    temperature decimal(18,2),
    JKM int
)
GO

-- FKUserDetail: FKUserDetail.cs
CREATE TABLE dbo.FKUserDetail (
    EmpID int IDENTITY(1,1) PRIMARY KEY,
    Name varchar(100),
    Shenfenzheng varchar(36),
    IsBlack bit,
    HasDeal bit,
    ImageZJUrl varchar(300),
    ImageUrl varchar(300),
    Remark varchar(200),
    AddTime datetime
)
GO

-- FKInfo: FKUserDetail.cs, HL/FKJKM.cs
CREATE TABLE dbo.FKInfo (
    EmpID int NOT NULL PRIMARY KEY,
    Kaoqinhao varchar(50),
    Name varchar(100),
    SFZHM varchar(36),
    cardnumber varchar(200),
    FKYXkssj datetime,
    FKYXjssj datetime,
    FKCQ varchar(100),
    FKZYAddressIDS varchar(500),
    FKZYAddress varchar(200),
    Status int,
    enable int,
    isOk bit NOT NULL,
    isSuiCong int NOT NULL
)
GO

-- MachinesArea: HL/FKJKM.cs
CREATE TABLE dbo.MachinesArea (
    ID int NOT NULL PRIMARY KEY,
    AreaNum varchar(50),
    AreaName varchar(100),
    deleted bit
)
GO

-- AIGroup: FKUserDetail.cs
CREATE TABLE dbo.AIGroup (
    ID int NOT NULL PRIMARY KEY
)
GO

-- AIGroupList: FKUserDetail.cs
CREATE TABLE dbo.AIGroupList (
    HeadID int,
    AreaID int
)
GO

-- DeptInfo: FKUserDetail.cs, WelleTra/cyCard.cs, WelleTra/cyDevCmd.cs
CREATE TABLE dbo.DeptInfo (
    DeptID int NOT NULL PRIMARY KEY,
    DeptName varchar(100),
    AIDGroupIDs varchar(500),
    deleted bit
)
GO

-- AISnapRec: MegVii/AISnapRec.cs
CREATE TABLE dbo.AISnapRec (
    ID int IDENTITY(1,1) PRIMARY KEY,
    temperature decimal(18,2),
    photoname varchar(250),
    photopath varchar(300),
    SourceTable varchar(50),
    EmpId int,
    Name varchar(50),
    CheckTime datetime,
    ValidStatus int,
    Shenfenzheng varchar(18),
    MachineID int,
    AreaID int,
    addtime datetime
)
GO

-- AIAlarm: BRINEZA/AIAlarm.cs
CREATE TABLE dbo.AIAlarm (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DataID varchar(50),
    MachineID int,
    DeptID int,
    CheckTime datetime,
    AlarmType varchar(100),
    AlarmPicture1 varchar(200),
    AlarmPicture2 varchar(200)
)
GO

-- AllCategory: AllCategory.cs, ElveDor/tb_iocar_dev.cs, ElveDor/Mac.cs, ElveDor/GetCmd.cs, ElveDor/GetCmdAI.cs, PkModel/GetCmd.cs
CREATE TABLE dbo.AllCategory (
    CategoryID int IDENTITY(1,1) PRIMARY KEY,
    CategoryCode varchar(50) NOT NULL,
    CategoryName nvarchar(100) NOT NULL,
    GroupName varchar(50) NOT NULL,
    Remark nvarchar(200) NOT NULL,
    Deleted bit NOT NULL DEFAULT (0),
    Rank int NOT NULL DEFAULT (0),
    M1 varchar(100),
    M2 varchar(100),
    M3 varchar(100),
    M4 varchar(100)
)
GO

-- tb_iocar_emp: tb_iocar_emp.cs
CREATE TABLE dbo.tb_iocar_emp (
    EmpID int NOT NULL PRIMARY KEY,
    ParkTypeIDS varchar(200),
    ParkTypeNames varchar(500),
    EndDate datetime,
    Remark varchar(200),
    UpdateTime datetime,
    Flag int,
    XFTime datetime
)
GO

-- tb_iocar_history: tb_iocar_history.cs, ElveDor/tb_iocar_history.cs, ElveDor/Mac.cs
-- car_color, vehicle_type, plate_color and is_whitelist are also added by IniSql (ElveDor/Mac.cs, modes 1/2) but stay here,
-- because ElveDor/tb_iocar_history.cs writes them in modes 3/4 too, where that IniSql never runs.
CREATE TABLE dbo.tb_iocar_history (
    ID int NOT NULL,
    nodeName varchar(50),
    nodeflag varchar(50),
    nodeaddr varchar(50),
    CarPlate varchar(50),
    ioTime datetime,
    ImgName varchar(500),
    ImgUrl varchar(500),
    DataID varchar(50),
    WebSerId varchar(50),
    car_color varchar(32),
    vehicle_type varchar(32),
    plate_color varchar(32),
    is_whitelist int NOT NULL DEFAULT (1)
)
GO

-- tb_iocar_dev: ElveDor/Mac.cs, ElveDor/tb_iocar_dev.cs, ElveDor/GetCmd.cs, ElveDor/GetCmdAI.cs, PkModel/GetCmd.cs
CREATE TABLE dbo.tb_iocar_dev (
    id int IDENTITY(1,1) PRIMARY KEY,
    DeptID int NOT NULL DEFAULT (0),
    park_id varchar(50),
    lane_id varchar(50),
    cam_name varchar(36),
    cam_id varchar(50),
    cam_ip varchar(36),
    version varchar(50),
    remark varchar(100),
    produceType int,
    token varchar(36),
    addtime datetime,
    connTime datetime,
    deleted bit NOT NULL DEFAULT (0),
    deleteDate datetime
)
GO

-- tb_iocar_dev_sn: ElveDor/Mac.cs (its IniSql creates the same table when it is missing)
CREATE TABLE dbo.tb_iocar_dev_sn (
    id int IDENTITY(1,1) NOT NULL,
    cam_id varchar(36) NOT NULL DEFAULT (''),
    addtime datetime NOT NULL DEFAULT (getdate())
)
GO

-- tb_iocar_cmd: ElveDor/GetCmd.cs, ElveDor/GetCmdAI.cs, ElveDor/Mac.cs, PkModel/GetCmd.cs
CREATE TABLE dbo.tb_iocar_cmd (
    ID int IDENTITY(1,1) PRIMARY KEY,
    MachineID int,
    cam_id varchar(50),
    park_id varchar(50),
    park_code varchar(50),
    DoType int,
    EmpID int,
    EmpName varchar(100),
    CommandNum int,
    Chepai nvarchar(50),
    Start_date datetime,
    End_date datetime,
    HasAdd int,
    OperSing int,
    remark varchar(1000),
    OperTime datetime
)
GO

-- t_carInOutBefore: ElveDor/carInOutBefore.cs
CREATE TABLE dbo.t_carInOutBefore (
    ID int IDENTITY(1,1) PRIMARY KEY,
    inID bigint,
    inLaneId varchar(50),
    inTime datetime,
    outID bigint,
    outLaneId varchar(50),
    outTime datetime,
    parkingId varchar(50),
    plateNumber varchar(50),
    token varchar(50),
    queryFeeUrl varchar(200),
    paySuccessUrl varchar(200),
    gateControlUrl varchar(200),
    queryFeeJson varchar(2000),
    paySuccessJson varchar(2000),
    gateControlJson varchar(2000),
    totalFee decimal(18,2),
    payFee decimal(18,2),
    payTime datetime,
    order_id varchar(50),
    outer_order_id varchar(50),
    addtime1 datetime,
    addtime2 datetime,
    inImgUrl varchar(200),
    inPlateImgUrl varchar(200),
    outImgUrl varchar(200),
    outPlateImgUrl varchar(200)
)
GO

-- UserRecord: CountriesFace/UserRecord.cs, CountriesFace/CheckMemorySpam.cs
CREATE TABLE dbo.UserRecord (
    TaskID varchar(50),
    CmdType int,
    JsonText nvarchar(max),
    DeviceNumber varchar(50),
    AddTime datetime,
    Account varchar(50),
    State int NOT NULL DEFAULT (0)
)
GO

-- DevicRecord: CountriesFace/DevicRecord.cs, CountriesFace/CheckMemorySpam.cs
CREATE TABLE dbo.DevicRecord (
    TaskID varchar(50),
    CmdType int,
    JsonText nvarchar(max),
    DeviceNumber varchar(50),
    AddTime datetime,
    State int
)
GO

-- ExecutiveCondition: CountriesFace/ExecutiveCondition.cs
CREATE TABLE dbo.ExecutiveCondition (
    TaskID varchar(50),
    CmdType int,
    DeviceNumber varchar(50),
    AddTime datetime,
    Account varchar(50)
)
GO

-- Device: CountriesFace/LTP.cs, CountriesFace/CheckMemorySpam.cs
CREATE TABLE dbo.Device (
    DeviceNumber varchar(50),
    DeviceName varchar(100),
    DeviceAreaName varchar(100),
    CompanyId int,
    CompanyCode int,
    AccessTime datetime,
    DeleteState int,
    DevicState int,
    DeleteFlag bit
)
GO

-- ProjectInformation: CountriesFace/LTP.cs
CREATE TABLE dbo.ProjectInformation (
    ID int NOT NULL PRIMARY KEY,
    HttpUrl varchar(200),
    UnregisteredUrl varchar(200)
)
GO

-- UserInformation: CountriesFace/LTP.cs
CREATE TABLE dbo.UserInformation (
    Account varchar(50),
    Password varchar(50),
    Token varchar(100),
    CompanyId int,
    CompanyCode int,
    DeleteState int,
    UserType int
)
GO

-- ProjectUser: CountriesFace/UserRecord.cs
CREATE TABLE dbo.ProjectUser (
    CompanyCode int,
    UserID varchar(50),
    Name varchar(100),
    Ic varchar(50),
    IdCard varchar(36),
    UserType int,
    PhotoPath varchar(300),
    Account varchar(50),
    DeviceNumber varchar(50),
    AddTime datetime,
    UpdateTime datetime
)
GO

-- cyMacEmp: WelleTra/cyDevCmd.cs
CREATE TABLE dbo.cyMacEmp (
    ID int IDENTITY(1,1) PRIMARY KEY,
    MachineID int,
    machine_sn varchar(50),
    EmpID int,
    EmpName varchar(100),
    kaoqinhao varchar(50),
    CommandNum int,
    OperSing int,
    remark varchar(1000),
    OperTime datetime
)
GO

-- cyQiYu: WelleTra/cyDEVICE.cs, cache.cs
CREATE TABLE dbo.cyQiYu (
    QyNO varchar(50),
    JgNO varchar(50)
)
GO

-- cyJG: WelleTra/cyDEVICE.cs
CREATE TABLE dbo.cyJG (
    Jgbh varchar(50),
    JgName varchar(100)
)
GO

-- cyDEVICE: WelleTra/cyDEVICE.cs, WelleTra/cyBill.cs
CREATE TABLE dbo.cyDEVICE (
    MacID int,
    JH int,
    DeviceNO varchar(50),
    PZNO varchar(50),
    DevType varchar(50),
    XH varchar(50),
    DevState int,
    DNS varchar(100),
    IP varchar(50),
    Port int,
    CardClass int,
    IsBusy int,
    PauseUse bit,
    AutoDE bit,
    bak varchar(50),
    XiaoCan bit,
    sbyt int,
    xh2 varchar(50),
    yxClass varchar(50)
)
GO

-- cyFaceFeeRule: WelleTra/cyFaceFeeRule.cs
CREATE TABLE dbo.cyFaceFeeRule (
    ID int NOT NULL PRIMARY KEY,
    Name varchar(100),
    disp_holding int,
    repeat_face_time int,
    free_card int,
    qrcode_passtime int,
    admin_id varchar(50),
    admin_card varchar(50),
    admin_pwd varchar(50),
    off_line_consum_enable bit,
    face_pay_enable bit,
    cloud_card_enable bit,
    card_enable bit,
    wx_enable bit,
    zfb_enable bit,
    enable_consume_password int,
    restart_type bit,
    restart_time varchar(20),
    realtime_to_offline_out_time int,
    consume_communication_out_time int,
    cosine_default decimal(18,2),
    live_test bit,
    sys_dormancy_time int,
    depth_perception int,
    title varchar(100),
    qrcode_switch bit,
    pot_test bit,
    qr_code_pass bit,
    CCLimit1 int,
    CCLimit2 int,
    CCLimit3 int,
    CCLimit4 int,
    CCDE1 decimal(18,2),
    CCDE2 decimal(18,2),
    CCDE3 decimal(18,2),
    CCDE4 decimal(18,2),
    CCXFTye1 int,
    CCXFTye2 int,
    CCXFTye3 int,
    CCXFTye4 int,
    consume_type int,
    fix_money decimal(18,2),
    per_maxconsume decimal(18,2),
    groups varchar(50),
    groupNameS varchar(200),
    Modifytime datetime,
    Deleted bit,
    DeleteDate datetime
)
GO

-- cyCanCi: WelleTra/cyCanCi.cs
CREATE TABLE dbo.cyCanCi (
    XH varchar(10) NOT NULL PRIMARY KEY,
    CCName varchar(50),
    BeginTime varchar(5),
    EndTime varchar(5),
    AutoDE decimal(18,2),
    bak varchar(100),
    wbyxjc bit,
    wbdkje decimal(18,2),
    bcBeginTime varchar(5),
    bcEndTime varchar(5),
    bcje decimal(18,2),
    bccs int,
    bctqfz int,
    bcyxkc bit,
    BcEnable bit
)
GO

-- cyCard: WelleTra/cyCard.cs, WelleTra/cyDevCmd.cs
CREATE TABLE dbo.cyCard (
    id int NOT NULL PRIMARY KEY,
    empid int,
    KH int,
    CardName varchar(50),
    State int,
    CardLevel int,
    YJ decimal(18,2),
    yj2 decimal(18,2),
    ssje decimal(18,2),
    zsje decimal(18,2),
    khje decimal(18,2),
    SXF decimal(18,2),
    YE decimal(18,2),
    BZYE decimal(18,2),
    Glkh int,
    Lsh int,
    STid varchar(50),
    bak varchar(100),
    FKDate datetime,
    yxrq datetime,
    LastJCTime datetime,
    bzyxq datetime
)
GO

-- cyCardClass: WelleTra/cyCardClass.cs, cache.cs
-- IniSql (cache.cs) adds cc1TimeS, cc1TimeE, cc2TimeS, cc2TimeE, cc3TimeS, cc3TimeE, cc4TimeS, cc4TimeE.
CREATE TABLE dbo.cyCardClass (
    ClassNO varchar(5) NOT NULL PRIMARY KEY,
    ClassName varchar(50),
    DayOnce int,
    MaxJeOnce decimal(18,2),
    DayTotal decimal(18,2),
    CardJeMin decimal(18,2),
    CardJeMax decimal(18,2),
    Xfjg int,
    zk decimal(18,2),
    je1 decimal(18,2),
    je2 decimal(18,2),
    je3 decimal(18,2),
    je4 decimal(18,2),
    bzje decimal(18,2),
    wbyxjc bit NOT NULL,
    wbdkje decimal(18,2),
    dje1 decimal(18,2),
    dje2 decimal(18,2),
    dje3 decimal(18,2),
    dje4 decimal(18,2),
    wbdkje1 decimal(18,2),
    wbdkje2 decimal(18,2),
    wbdkje3 decimal(18,2),
    wbdkje4 decimal(18,2),
    CCCSLimit1 int,
    CCCSLimit2 int,
    CCCSLimit3 int,
    CCCSLimit4 int,
    dje1Gs varchar(100),
    dje2Gs varchar(100),
    dje3Gs varchar(100),
    dje4Gs varchar(100)
)
GO

-- cyBill: WelleTra/cyBill.cs, WelleTra/cyCanCi.cs, cache.cs
-- out_trade_id is also added by IniSql (cache.cs) but stays here, because P_CyBillSm writes it.
CREATE TABLE dbo.cyBill (
    empid int,
    KH int,
    CardName varchar(50),
    je decimal(18,2),
    type int,
    rq datetime,
    jh int,
    out_trade_id varchar(50)
)
GO

-- cyBill1Days: WelleTra/cyBill.cs, cache.cs
-- out_trade_id is also added by IniSql (cache.cs) but stays here, because P_CyBillSm writes it.
CREATE TABLE dbo.cyBill1Days (
    empid int,
    je decimal(18,2),
    type int,
    rq datetime,
    cc varchar(20),
    bcjcRq varchar(10),
    jh int,
    macStream int,
    out_trade_id varchar(50)
)
GO

-- cyBill_Mac: WelleTra/cyBill.cs, cache.cs
-- IniSql (cache.cs) adds out_trade_id.
CREATE TABLE dbo.cyBill_Mac (
    type int,
    jyrq datetime,
    ye decimal(18,2),
    payFee int,
    MacID varchar(50),
    CardName varchar(50),
    macStream int,
    aadtime datetime,
    online bit
)
GO

-- cybcjl: WelleTra/cyBill.cs
CREATE TABLE dbo.cybcjl (
    empid int,
    bbjl int,
    ccid varchar(20),
    bcrq varchar(10)
)
GO

-- cyBZ: WelleTra/cyCard.cs
CREATE TABLE dbo.cyBZ (
    CardName varchar(50),
    EmpID int,
    bzje decimal(18,2),
    czrq datetime
)
GO

-- cyCZ: WelleTra/cyCard.cs
CREATE TABLE dbo.cyCZ (
    CardName varchar(50),
    EmpID int,
    JyType int,
    JyRQ datetime
)
GO

-- SysParam: WelleTra/SysParam.cs
CREATE TABLE dbo.SysParam (
    SysType int NOT NULL,
    ParaName varchar(50) NOT NULL,
    ParaValue varchar(max),
    ParaValueNew varchar(max),
    Reserver varchar(200)
)
GO

-- vv_machines: cache.cs (modes 3/4); this single-database form takes db_name from DB_NAME().
CREATE VIEW dbo.vv_machines
AS
SELECT DB_NAME() AS db_name,
    m.ID,
    m.machine_sn,
    m.Area,
    m.AreaName,
    m.devType,
    m.devTypeUse,
    m.inout,
    0 AS InSchool,
    m.MachineAlias,
    m.Deleted,
    m.FeeRuleID,
    m.MacYzfs,
    m.EnableFk
FROM dbo.Machines m
GO

-- vv_tb_iocar_dev: ElveDor/Mac.cs (modes 3/4); this single-database form takes db_name from DB_NAME().
CREATE VIEW dbo.vv_tb_iocar_dev
AS
SELECT DB_NAME() AS db_name,
    d.id,
    d.DeptID,
    d.park_id,
    p.CategoryCode AS park_code,
    d.lane_id,
    l.CategoryCode AS lane_code,
    d.cam_name,
    d.cam_id,
    d.cam_ip,
    d.version,
    d.remark,
    d.produceType,
    d.token,
    d.addtime,
    d.connTime,
    d.deleted,
    d.deleteDate
FROM dbo.tb_iocar_dev d
LEFT JOIN dbo.AllCategory p ON p.CategoryID = d.park_id AND p.GroupName = 'ParkType'
LEFT JOIN dbo.AllCategory l ON l.CategoryID = d.lane_id AND l.GroupName = 'ParkLane'
GO

-- split: tb_iocar_emp.cs, WelleTra/cyCard.cs, WelleTra/cyCardClass.cs. The items of a list, one row (short_str) each;
-- empty items are left out.
CREATE FUNCTION dbo.split(@list varchar(max), @sep varchar(10))
RETURNS @items TABLE (short_str varchar(max))
AS
BEGIN
    DECLARE @at int, @item varchar(max)
    SET @list = ISNULL(@list, '') + @sep
    SET @at = CHARINDEX(@sep, @list)
    WHILE @at > 0
    BEGIN
        SET @item = SUBSTRING(@list, 1, @at - 1)
        IF @item <> ''
            INSERT INTO @items (short_str) VALUES (@item)
        SET @list = SUBSTRING(@list, @at + LEN(@sep), DATALENGTH(@list))
        SET @at = CHARINDEX(@sep, @list)
    END
    RETURN
END
GO

-- P_CyBillSm_Valid: WelleTra/cyBill.cs. Checks a charge without writing: @Result 0 = it can be made,
-- 1 = no card in state 0 by that CardName, 2 = the balance is below the fee (8 stays the DAL's own failure code).
CREATE PROCEDURE dbo.P_CyBillSm_Valid
    @CardName varchar(50),
    @Fee decimal(18,2),
    @MacID varchar(50),
    @czyID int,
    @type int,
    @jyrq datetime,
    @PayType int,
    @macStream int,
    @Result int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @YE decimal(18,2)
    SET @YE = (SELECT TOP 1 ISNULL(YE, 0) FROM dbo.cyCard WHERE CardName = @CardName AND State = 0)
    IF @YE IS NULL
        SET @Result = 1
    ELSE IF @YE < @Fee
        SET @Result = 2
    ELSE
        SET @Result = 0
END
GO

-- P_CyBillSm: WelleTra/cyBill.cs. Makes the charge that P_CyBillSm_Valid allows: takes the fee off the card's
-- balance and writes the bill to cyBill and cyBill1Days, with the device's JH (cyDEVICE by MacID), the meal
-- period the time falls in (cyCanCi, as cyCanCi.GetModel finds it) and the day as yyyy-MM-dd.
CREATE PROCEDURE dbo.P_CyBillSm
    @CardName varchar(50),
    @Fee decimal(18,2),
    @MacID varchar(50),
    @czyID int,
    @type int,
    @jyrq datetime,
    @PayType int,
    @macStream int,
    @Result int OUTPUT,
    @bak varchar(50),
    @out_trade_id varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.P_CyBillSm_Valid @CardName, @Fee, @MacID, @czyID, @type, @jyrq, @PayType, @macStream, @Result OUTPUT
    IF @Result <> 0
        RETURN
    DECLARE @empid int, @KH int, @jh int, @cc varchar(20), @t varchar(5)
    SELECT @empid = empid, @KH = KH FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
    SET @jh = (SELECT TOP 1 JH FROM dbo.cyDEVICE WHERE MacID = @MacID)
    SET @t = CONVERT(varchar(5), @jyrq, 108)
    SET @cc = (SELECT TOP 1 XH FROM dbo.cyCanCi
        WHERE (BeginTime <= EndTime AND @t BETWEEN BeginTime AND EndTime) OR (BeginTime > EndTime AND (@t >= BeginTime OR @t <= EndTime))
        ORDER BY XH)
    UPDATE dbo.cyCard SET YE = YE - @Fee WHERE CardName = @CardName AND State = 0
    INSERT INTO dbo.cyBill (empid, KH, CardName, je, type, rq, jh, out_trade_id)
    VALUES (@empid, @KH, @CardName, @Fee, @type, @jyrq, @jh, @out_trade_id)
    INSERT INTO dbo.cyBill1Days (empid, je, type, rq, cc, bcjcRq, jh, macStream, out_trade_id)
    VALUES (@empid, @Fee, @type, @jyrq, @cc, CONVERT(varchar(10), @jyrq, 120), @jh, @macStream, @out_trade_id)
END
GO

-- P_CyBill: WelleTra/cyBill.cs, at the top-up terminal (MacID). Types 2 and 8 (top-ups), 12 and 7 (refunds to the card)
-- add the fee to the balance, whatever it is, and write the bill rows (no meal period); @Result 1 = no card in state 0.
-- Any other type is P_CyBillSm's charge, without a payment type or order number.
CREATE PROCEDURE dbo.P_CyBill
    @CardName varchar(50),
    @Fee decimal(18,2),
    @MacID varchar(50),
    @czyID int,
    @type int,
    @jyrq datetime,
    @macStream int,
    @Result int OUTPUT,
    @bak varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    IF @type NOT IN (2, 8, 12, 7)
    BEGIN
        EXEC dbo.P_CyBillSm @CardName, @Fee, @MacID, @czyID, @type, @jyrq, 0, @macStream, @Result OUTPUT, @bak, NULL
        RETURN
    END
    IF NOT EXISTS (SELECT * FROM dbo.cyCard WHERE CardName = @CardName AND State = 0)
    BEGIN
        SET @Result = 1
        RETURN
    END
    DECLARE @empid int, @KH int, @jh int
    SELECT @empid = empid, @KH = KH FROM dbo.cyCard WHERE CardName = @CardName AND State = 0
    SET @jh = (SELECT TOP 1 JH FROM dbo.cyDEVICE WHERE MacID = @MacID)
    UPDATE dbo.cyCard SET YE = ISNULL(YE, 0) + @Fee WHERE CardName = @CardName AND State = 0
    INSERT INTO dbo.cyBill (empid, KH, CardName, je, type, rq, jh)
    VALUES (@empid, @KH, @CardName, @Fee, @type, @jyrq, @jh)
    INSERT INTO dbo.cyBill1Days (empid, je, type, rq, bcjcRq, jh, macStream)
    VALUES (@empid, @Fee, @type, @jyrq, CONVERT(varchar(10), @jyrq, 120), @jh, @macStream)
    SET @Result = 0
END
GO
