/*
 * Checks the two trace schemas, both built without a server. The Analysis Services schema keeps
 * only its own columns, reads events and categories from its embedded description, and names event
 * classes and subclasses through lookups. The SQL Server schema finds columns by name regardless
 * of case and gives each column a distinct code. Each test builds its own schema, so none depends
 * on another.
 */
using System.Collections.Generic;
using Xunit;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace BackEnd.Tests.Common
{
    public class SchemaTests
    {
        [Fact]
        public void AnalysisServicesSchemaKeepsOnlyItsColumns()
        {
            SqlAnalysisServicesTraceSchema schema = new SqlAnalysisServicesTraceSchema();

            // Columns outside this schema, such as Reads and HostName, are looked up as null
            // rather than throwing.
            Assert.Null(schema.Columns["Reads"]);
            Assert.Null(schema.Columns["HostName"]);
            Assert.Equal(42, schema.Columns["TextData"].ColumnCode);
            Assert.Equal(39, schema.Columns["SessionID"].ColumnCode);
            Assert.NotNull(schema.Columns["EventSubclass"]);
            // Enumerating the collection visits only the kept columns, and none of them may carry
            // the code -999.
            foreach (ITraceColumnDef def in schema.Columns)
                Assert.NotEqual(-999, def.ColumnCode);
        }

        [Fact]
        public void AnalysisServicesEventsComeFromTheEmbeddedSchema()
        {
            SqlAnalysisServicesTraceSchema schema = new SqlAnalysisServicesTraceSchema();

            Assert.Equal("Discover Events", schema.GetEventCategory("DiscoverBegin"));
            // An event that is not in the schema falls into the Other category.
            Assert.Equal("Other", schema.GetEventCategory("NoSuchEvent"));
            Assert.Contains("QueryEnd", schema.EventCategories["Queries Events"]);
            Assert.Contains("Duration", schema.EventColumns["DiscoverEnd"]);
            // Column lists are kept per event: DiscoverEnd has Duration but DiscoverBegin does
            // not.
            Assert.DoesNotContain("Duration", schema.EventColumns["DiscoverBegin"]);
        }

        [Fact]
        public void AnalysisServicesLookupsNameEventClassesAndSubclasses()
        {
            SqlAnalysisServicesTraceSchema schema = new SqlAnalysisServicesTraceSchema();
            ITraceColumnDef eventClass = schema.Columns["EventClass"];
            ITraceColumnDef subclass = schema.Columns["EventSubclass"];

            // The event class lookup maps numeric codes to names, and an unknown code reads as
            // (UNKNOWN) instead of failing.
            Assert.Equal("DiscoverBegin", eventClass.LookupList[36]);
            Assert.Equal("QueryEnd", eventClass.LookupList[10]);
            Assert.Equal("(UNKNOWN)", eventClass.LookupList[9999]);
            // Subclass names are keyed first by event class code and then by subclass code, so the
            // same subclass number can name different things under different classes.
            Assert.Equal("DISCOVER_XML_METADATA", subclass.LookupDictionary[36][31]);
            Assert.Equal("MDXQuery", subclass.LookupDictionary[9][0]);
            Assert.Equal("Process", subclass.LookupDictionary[5][1]);
        }

        [Fact]
        public void SqlServerSchemaFindsColumnsByNameIgnoringCase()
        {
            SqlServerTraceSchema schema = new SqlServerTraceSchema();
            // Two lookups that differ only in case return the very same definition object.
            Assert.Same(schema.Columns["Duration"], schema.Columns["duration"]);
            Assert.Null(schema.Columns["NoSuchColumn"]);

            // each column has its own trace column code
            Assert.Equal(33, schema.Columns["Handle"].ColumnCode);
            HashSet<int> codes = new HashSet<int>();
            // HashSet.Add returns false on a repeated code, and the column name becomes the
            // failure message.
            foreach (ITraceColumnDef def in schema.Columns)
                Assert.True(codes.Add(def.ColumnCode), def.Name);
        }
    }
}
