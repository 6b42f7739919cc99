-- Tables of the shared library in C:\Users\Public\SharedLibrary\.
-- Run it on each <Manufacturer>.xml (an SQLite file: Full_Table, Options_Hard, Options) and on
-- Parameters.sqlite3 (Parameters, Devices, ManufacturerAliases); the other tables stay empty.

-- One row per model. Manufacturer/Model are searched; Manuf/Mod are the names read back.
-- INs/OUTs: "Layer:Quantity_ConnectorInfo(Description\..." or "No". Options/Options_Hard: "Yes"
-- when the model has software/hardware options. Width/Height/Depth: chassis size.
CREATE TABLE IF NOT EXISTS Full_Table (
    Manufacturer TEXT NOT NULL DEFAULT '',
    Model TEXT NOT NULL DEFAULT '',
    Manuf TEXT NOT NULL DEFAULT '',
    Mod TEXT NOT NULL DEFAULT '',
    Sysname TEXT NOT NULL DEFAULT '',
    INs TEXT NOT NULL DEFAULT 'No',
    OUTs TEXT NOT NULL DEFAULT 'No',
    Power REAL NOT NULL DEFAULT 0,
    Options TEXT NOT NULL DEFAULT 'No',
    Type TEXT NOT NULL DEFAULT '',
    Options_Hard TEXT NOT NULL DEFAULT 'No',
    User TEXT NOT NULL DEFAULT '',
    Comment TEXT NOT NULL DEFAULT '',
    Width REAL NOT NULL DEFAULT 0,
    Height REAL NOT NULL DEFAULT 0,
    Depth REAL NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS Options_Hard (
    Manufacturer TEXT NOT NULL DEFAULT '',
    Model TEXT NOT NULL DEFAULT '',
    INs TEXT NOT NULL DEFAULT 'No',
    OUTs TEXT NOT NULL DEFAULT 'No',
    Comment TEXT NOT NULL DEFAULT '',
    Power TEXT NOT NULL DEFAULT '0',
    OptName TEXT NOT NULL DEFAULT '');

CREATE TABLE IF NOT EXISTS Options (
    Manufacturer TEXT NOT NULL DEFAULT '',
    Model TEXT NOT NULL DEFAULT '',
    Comment TEXT NOT NULL DEFAULT '',
    OptName TEXT NOT NULL DEFAULT '');

CREATE TABLE IF NOT EXISTS Parameters (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    parameter VARCHAR(200));

-- Parameter values per model, e.g. 'Slot': how many chassis slots a card takes.
CREATE TABLE IF NOT EXISTS Devices (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    manufacturer TEXT,
    model TEXT,
    value TEXT,
    parameter INTEGER,
    FOREIGN KEY(parameter) REFERENCES Parameters(id));

-- Name1 is replaced by Name2 in exports when UseAsDefaultExport is 1.
CREATE TABLE IF NOT EXISTS ManufacturerAliases (
    Name1 TEXT NOT NULL,
    Name2 TEXT NOT NULL,
    UseAsDefaultExport INTEGER NOT NULL DEFAULT 0);
