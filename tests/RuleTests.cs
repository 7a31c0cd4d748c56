/*
 * Checks two rule sets without any forms. The first is how search filters turn into search
 * strings. The second is template field validation through a session opened on a fresh repository
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Laserfiche.Library.Search;
using Xunit;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the search strings the filters build, and field validation and parsing.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SearchFilters_BuildTheSearchStrings()
        {
            // Or joins the inner group's items with |, while the outer group's default joins them
            // with &; each group is wrapped in parentheses.
            var group = new GroupSearchFilter { Operator = GroupSearchLogicalOperators.Or };
            // Quotes in the name are doubled, and the repeated Document type is written once, so
            // Document, Folder, Document gives Type=DF.
            group.Items.Add(new EntryNameSearchFilter("say \"hi\"*", new[] { EntryNameSearchTypes.Document, EntryNameSearchTypes.Folder, EntryNameSearchTypes.Document }));
            group.Items.Add(new TextSearchFilter("zebra"));
            var outer = new GroupSearchFilter();
            outer.Items.Add(new WithinFolderSearchFilter(@"\Invoices"));
            outer.Items.Add(group);

            Assert.Equal("({LF:Lookin=\"\\Invoices\", Subfolders=Y} & ({LF:Name=\"say \"\"hi\"\"*\", Type=DF} | \"zebra\"))", outer.ToSearchString());
            // A name filter given no types writes no Type part, while the folder filter adds
            // Subfolders=Y.
            Assert.Equal("{LF:Name=\"a\"}", new EntryNameSearchFilter("a").ToSearchString());
            // Empty or missing values are refused when the string is built, not when the filter is
            // made.
            Assert.Throws<InvalidOperationException>(() => new GroupSearchFilter().ToSearchString());
            Assert.Throws<InvalidOperationException>(() => new EntryNameSearchFilter("").ToSearchString());
            Assert.Throws<InvalidOperationException>(() => new TextSearchFilter(null).ToSearchString());
            Assert.Throws<InvalidOperationException>(() => new WithinFolderSearchFilter().ToSearchString());
        }

        [Fact]
        public void ValidateFieldValues_ParsesEachTypeAndRejectsWhatItCannotParse()
        {
            using (var repository = new TestRepository())
            using (var client = SessionManager.CreateSession(repository.Context, new ConnectionSettings { Server = "localhost", Repository = repository.Name, Username = "admin", Password = "admin123" }))
            {
                Func<string, TemplateFieldTypes, string[], FieldValue> field = (name, type, values) => new FieldValue { Name = name, Type = type, StringValues = values };
                var fields = new List<FieldValue>
                {
                    field("Invoice Number", TemplateFieldTypes.Long, new[] { "42" }),
                    field("Amount", TemplateFieldTypes.Number, new[] { "12.5" }),
                    field("Invoice Date", TemplateFieldTypes.Date, new[] { "2024-03-01", "" }),
                    field("Notes", TemplateFieldTypes.Data, new[] { "skipped" })
                };

                // Validation writes the parsed values into each FieldValue's ValidatedValues.
                client.ValidateFieldValues("Invoice", fields);

                // Long parses to uint 42 and Number to decimal 12.5. A date becomes a DateTime, an
                // empty date value is kept as "", and the Data field is left unparsed.
                Assert.Equal(new object[] { 42u }, fields[0].ValidatedValues);
                Assert.Equal(new object[] { 12.5m }, fields[1].ValidatedValues);
                Assert.Equal(new object[] { new DateTime(2024, 3, 1), "" }, fields[2].ValidatedValues);
                Assert.Null(fields[3].ValidatedValues);

                Action<FieldValue> validate = value => client.ValidateFieldValues("Invoice", new[] { value });
                // Long is unsigned here, so -1 fails, and 70000 is beyond the Short range. An
                // empty value list for Invoice Number counts as a missing required field. An
                // unknown type raises ArgumentException, and an unknown field name raises some
                // exception.
                Assert.StartsWith("The Long Integer entered is invalid.", Assert.Throws<Exception>(() => validate(field("Invoice Number", TemplateFieldTypes.Long, new[] { "-1" }))).Message);
                Assert.StartsWith("The Short Integer entered is invalid.", Assert.Throws<Exception>(() => validate(field("Amount", TemplateFieldTypes.Short, new[] { "70000" }))).Message);
                Assert.StartsWith("The date entered is invalid.", Assert.Throws<Exception>(() => validate(field("Invoice Date", TemplateFieldTypes.Date, new[] { "soon" }))).Message);
                Assert.StartsWith("One or more required fields", Assert.Throws<Exception>(() => validate(field("Invoice Number", TemplateFieldTypes.Long, new string[0]))).Message);
                Assert.Throws<ArgumentException>(() => validate(field("Invoice Number", (TemplateFieldTypes)99, new[] { "1" })));
                Assert.ThrowsAny<Exception>(() => validate(field("No Such Field", TemplateFieldTypes.String, new[] { "x" })));
            }
        }
    }
}
