// Stand-in for Microsoft.SqlServer.Instapi. The trace reader only loads this assembly by name to
// check that the SQL Server SDK is present; it uses nothing from it, so the assembly is empty.
