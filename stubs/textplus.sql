-- Stand-in for SQL Server's string "+" (part of the OLE DB stand-in, stubs/OleDb.cs): the pages join
-- text with "+", which PostgreSQL gives text through textcat. Loaded before src/App_Data/schema.sql.
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
