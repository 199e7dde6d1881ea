-- Stand-in for what SQL Server gives the first commit's SQL and PostgreSQL lacks (part of the OLE DB
-- stand-in, stubs/OleDb.cs): string "+", through textcat, and case-insensitive text (SQL Server's default
-- collation), through citext, the type of the schema's text columns. Loaded before src/App_Data/schema.sql.
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE EXTENSION citext;
