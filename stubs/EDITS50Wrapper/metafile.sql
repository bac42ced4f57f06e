-- Schema of an edits metafile: the tables and columns that EditsEngine, the dictionary editor and
-- the EDITS50Wrapper stand-in read or write. `sqlite3 my.smf < metafile.sql` makes an empty metafile.
CREATE TABLE EE_Agencies (PKey INTEGER PRIMARY KEY, OrgName TEXT NOT NULL);
CREATE TABLE EE_Layouts (PKey INTEGER PRIMARY KEY, AgencyPKey INTEGER, LayoutTag TEXT NOT NULL,
  LayoutName TEXT NOT NULL, LastModDate TEXT, Description TEXT);
CREATE TABLE EE_Fields (PKey INTEGER PRIMARY KEY, FieldNumber INTEGER NOT NULL, FieldName TEXT NOT NULL,
  LocalName TEXT, FieldLength INTEGER NOT NULL, DataType TEXT DEFAULT 'A');
CREATE TABLE EE_LayoutFieldsPivot (PKey INTEGER PRIMARY KEY, LayoutPKey INTEGER NOT NULL,
  FieldPKey INTEGER NOT NULL, StartPos INTEGER NOT NULL);
CREATE TABLE EE_Edits (PKey INTEGER PRIMARY KEY, EditTag TEXT NOT NULL, EditName TEXT NOT NULL,
  Description TEXT, IsMultiField INTEGER DEFAULT 0);
CREATE TABLE EE_EditFieldsPivot (PKey INTEGER PRIMARY KEY, EditPKey INTEGER NOT NULL, FieldPKey INTEGER NOT NULL);
CREATE TABLE EE_EditSets (PKey INTEGER PRIMARY KEY, EditSetTag TEXT NOT NULL, EditSetName TEXT NOT NULL);
CREATE TABLE EE_EditSetEditsPivot (PKey INTEGER PRIMARY KEY, EditSetPKey INTEGER NOT NULL, EditPKey INTEGER NOT NULL);
