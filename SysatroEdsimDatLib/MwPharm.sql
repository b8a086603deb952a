-- The MwPharm database (SQLite), as the MwPharm plug-in and DatMan read and write it.
PRAGMA foreign_keys = ON;
CREATE TABLE Diagram (DiagramID INTEGER PRIMARY KEY, HashCode TEXT, DiagramXML TEXT);
CREATE TABLE Drug (DrugID INTEGER PRIMARY KEY, DrugName TEXT, ATCode TEXT, DrugDesc TEXT, DefModelID INTEGER,
  LastModified TEXT, HideDrug INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Model (ModelID INTEGER PRIMARY KEY, ModelName TEXT, RefDrugID INTEGER REFERENCES Drug (DrugID) ON DELETE CASCADE,
  PubMedID TEXT, ModelDesc TEXT, PopulationXML TEXT, RefModDiaID INTEGER REFERENCES Diagram (DiagramID),
  HideModel INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Patient (PatID INTEGER PRIMARY KEY, PatNUM TEXT, PatName TEXT, BirthDate TEXT, Sex INTEGER, Race INTEGER,
  Address TEXT, ZipCode TEXT, City TEXT, Doctor TEXT, Physician TEXT, Ward TEXT, RoomNUM TEXT, PatDesc TEXT, Pathology TEXT,
  Bw REAL, Bh REAL, Ccr REAL, Ccr0 REAL, Dt REAL, CLcr REAL, KChild REAL, RFuncW INTEGER, RFunc INTEGER, LastModified TEXT,
  DefCaseID INTEGER, HidePatient INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Casus (CaseID INTEGER PRIMARY KEY, RefPatID INTEGER REFERENCES Patient (PatID) ON DELETE CASCADE,
  RefModelID INTEGER REFERENCES Model (ModelID) ON DELETE CASCADE, RefCaseDiaID INTEGER REFERENCES Diagram (DiagramID),
  CaseDate TEXT, CaseDesc TEXT, ModelXML TEXT, HideCasus INTEGER NOT NULL DEFAULT 0);
CREATE TABLE MwpUser (UserID INTEGER PRIMARY KEY, FullName TEXT, UserName TEXT, PassWord TEXT, AccessLevel INTEGER NOT NULL);
INSERT INTO MwpUser (UserID, FullName, UserName, PassWord, AccessLevel) VALUES (1, 'Administrator', 'admin', 'admin', 3);
