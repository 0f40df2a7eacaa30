-- Station table: one row a station, a column a MisDataFun.MobyTagType.
CREATE TABLE IF NOT EXISTS MIS_MOBY (
    OpName TEXT PRIMARY KEY,
    允许工作 INTEGER NOT NULL DEFAULT 0,
    WorkStart INTEGER NOT NULL DEFAULT 0,
    WorkStartIn TEXT NOT NULL DEFAULT '',
    EngineTypeID INTEGER NOT NULL DEFAULT 0,
    EngineType TEXT NOT NULL DEFAULT '',
    EngineID TEXT NOT NULL DEFAULT '',
    OrderForm TEXT NOT NULL DEFAULT '',
    产品型号代码_MES INTEGER NOT NULL DEFAULT 0,
    发动机型号_MES TEXT NOT NULL DEFAULT '',
    变速器序列号_MES TEXT NOT NULL DEFAULT '',
    订单号_MES TEXT NOT NULL DEFAULT '',
    MesRead INTEGER NOT NULL DEFAULT 0,
    MesReadOver INTEGER NOT NULL DEFAULT 0,
    EngineTypeGetOverPLC INTEGER NOT NULL DEFAULT 0,
    PartLoad INTEGER NOT NULL DEFAULT 0
);

-- Order serials (product ids), picked in entry order (Id).
CREATE TABLE IF NOT EXISTS OrderSerial (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    OrderForm TEXT NOT NULL,
    SerialNumber TEXT NOT NULL UNIQUE,
    EngineTypeID INTEGER NOT NULL,
    EngineType TEXT NOT NULL
);

-- Materials a station needs per product type: a scan is valid when it begins with MaterialCode.
CREATE TABLE IF NOT EXISTS StationMaterial (
    OpName TEXT NOT NULL,
    EngineTypeID INTEGER NOT NULL,
    MaterialType INTEGER NOT NULL,
    MaterialCode TEXT NOT NULL,
    PRIMARY KEY (OpName, EngineTypeID, MaterialType)
);

-- Scans of a part; Qty is 0 until Material_Insert books them.
CREATE TABLE IF NOT EXISTS MaterialScan (
    OpName TEXT NOT NULL,
    SerialNumber TEXT NOT NULL,
    MaterialType INTEGER NOT NULL,
    Barcode TEXT NOT NULL,
    Qty INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (OpName, SerialNumber, MaterialType)
);

-- Serials completed at a station (WorkOrderOpWorkOver) and their work (WorkStartInsert).
CREATE TABLE IF NOT EXISTS WorkRecord (
    OpName TEXT NOT NULL,
    SerialNumber TEXT NOT NULL,
    OrderForm TEXT NOT NULL,
    EngineTypeID INTEGER,
    EngineType TEXT,
    StartTime TEXT,
    EndTime TEXT,
    Qty INTEGER
);

CREATE TABLE IF NOT EXISTS Alarm (
    OpName TEXT NOT NULL,
    AlarmKey TEXT NOT NULL,
    AlarmText TEXT NOT NULL,
    Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS MesLog (
    OpName TEXT NOT NULL,
    LogType TEXT NOT NULL,
    Text TEXT NOT NULL,
    Time TEXT NOT NULL
);
