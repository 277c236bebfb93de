/*
 * Wraps the ADO.NET provider factories registered on the machine and maps connection-string
 * provider names to one of them. The static constructor reads the factory table once, and lookups
 * then search that list by invariant name or display name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Galmevex.Log4View.Db
{
    internal class DbProvider
    {
        public static readonly List<DbProvider> Classes;
        
        static DbProvider()
        {
            Classes = new List<DbProvider>();
            foreach (DataRow factoryRow in DbProviderFactories.GetFactoryClasses().Rows)
            {
                Classes.Add(new DbProvider(factoryRow));
            }
        }

        private static DbProvider FromName(string name)
        {
            // Invariant names are tried first and display names second; null comes back when
            // neither matches.
            return Classes.Find(x => x.InvariantName == name) ?? Classes.Find(x => x.Name == name);
        }

        public static DbProvider FromAdoName(string name)
        {
            // Checks run in this order, so a name containing both "OLEDB." and "ODBC" resolves to
            // the OleDb provider. A name matching none of the four substrings, or a provider that
            // is not registered, yields null.
            return name.Contains("OLEDB.")
                       ? FromName("System.Data.OleDb")
                       : name.Contains("SQLNCLI")
                             ? FromName("System.Data.Sql")
                             : name.Contains("ORCL")
                                   ? FromName("System.Data.Oracle")
                                   : name.Contains("ODBC")
                                         ? FromName("System.Data.Odbc")
                                         : null;
        }

        private DbProvider(DataRow factoryRow)
        {
            // Columns 0 to 3 of the factory table are the display name, description, invariant
            // name and assembly-qualified type name.
            Name = factoryRow[0].ToString();
            Description = factoryRow[1].ToString();
            InvariantName = factoryRow[2].ToString();
            AssemblyQualifiedName = factoryRow[3].ToString();
        }

        private string Name { get; set; }
        private string Description { get; set; }
        public string InvariantName { get; private set; }
        private string AssemblyQualifiedName { get; set; }

        public override string ToString()
        {
            return InvariantName;
        }
    }
}
