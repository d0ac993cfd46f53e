/*
 * Upgrades a VistaDB database file from the 20100406 layout to the 20110721 layout, and turns
 * stored publication type labels into enum member names. Convert opens the file with the converter
 * password and adds CreateDate/UpdateDate columns to many tables. It then rebuilds the Fact and
 * Person tables so that their paired integer date columns become single text columns, built by
 * EncodeDate. Next it inserts three fact types, rewrites publication types through
 * FixPublicationInDatabase, extends SourceLink and recreates a Deleted table. Last, it packs the
 * database, stamps the new version and closes it. The publication rewrite uses a static dictionary
 * that maps display labels and enum names to ChartReportType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VistaDB;
using VistaDB.Provider;
using System.IO;
using VELBELIO.Data.DB.DDA.Properties;
using System.Text;
using System.Xml;

namespace VELBELIO.Data.DB.DDA
{
    /// <summary>
    /// Converter used through the DdaFileConverter base: Source, Target and ConverterPassword
    /// describe the conversion, and Convert does the work through the inherited Open, Database,
    /// Close and password members.
    /// </summary>
    public class FileConverter20100406To20110721 : DdaFileConverter
    {
        /// <summary>
        /// Lookup from a publication label to its enum value, filled once by the static constructor
        /// and only read afterwards. Keys use the default string comparer, so a label must match
        /// exactly, including case and accents. Several labels can share one value, for example
        /// three pedigree labels all give Pedigree.
        /// </summary>
        private static Dictionary<String, ChartReportType> publicationTypeMapping;

        /// <summary>
        /// Runs once, before any static member of the class is first used. Dictionary.Add throws on
        /// a key that is already present, so adding a label that duplicates an existing key would
        /// make the whole type fail to initialize and every later call would throw.
        /// </summary>
        static FileConverter20100406To20110721() {
            publicationTypeMapping = new Dictionary<string, ChartReportType>();

            // Charts
            publicationTypeMapping.Add("Pedigree Chart", ChartReportType.Pedigree);
            publicationTypeMapping.Add("Tableau d'ascendance", ChartReportType.Pedigree);
            publicationTypeMapping.Add("Standard Vorfahrentafel", ChartReportType.Pedigree);

            publicationTypeMapping.Add("Descendant Chart", ChartReportType.Descendant);
            publicationTypeMapping.Add("Tableau de descendance", ChartReportType.Descendant);
            publicationTypeMapping.Add("Nachkommentafel", ChartReportType.Descendant);

            publicationTypeMapping.Add("Hourglass Chart", ChartReportType.Hourglass);
            publicationTypeMapping.Add("Tableau en sablier", ChartReportType.Hourglass);
            publicationTypeMapping.Add("Sanduhrtafel", ChartReportType.Hourglass);

            publicationTypeMapping.Add("Vertical Pedigree Chart", ChartReportType.Vertical_Pedigree);
            publicationTypeMapping.Add("Tableau d'ascendance vertical", ChartReportType.Vertical_Pedigree);
            publicationTypeMapping.Add("Vertikale Vorfahrentafel", ChartReportType.Vertical_Pedigree);

            publicationTypeMapping.Add("Relationship Chart", ChartReportType.Relationship);
            publicationTypeMapping.Add("Tableau de parenté", ChartReportType.Relationship);
            publicationTypeMapping.Add("Beziehungstafel", ChartReportType.Relationship);

            publicationTypeMapping.Add("Horizontal Hourglass Chart", ChartReportType.Horizontal_Hourglass);
            publicationTypeMapping.Add("Horizontale Sanduhrtafel", ChartReportType.Horizontal_Hourglass);

            publicationTypeMapping.Add("Bow Tie Chart", ChartReportType.Bowtie);
            publicationTypeMapping.Add("Schleifentafel", ChartReportType.Bowtie);

            // Each spelling needs its own key because lookup is exact: "180 Fan Chart" and "180º
            // Fan Chart" are different keys that both give Fan180.
            publicationTypeMapping.Add("180 Fan Chart", ChartReportType.Fan180);
            publicationTypeMapping.Add("180º Fan Chart", ChartReportType.Fan180);
            publicationTypeMapping.Add("180-Grad-Fächertafel", ChartReportType.Fan180);

            publicationTypeMapping.Add("Family Tree Chart", ChartReportType.Tree);
            publicationTypeMapping.Add("Familienstammbaumtafel", ChartReportType.Tree);

            publicationTypeMapping.Add("Extended Family Chart", ChartReportType.ExtendedFamily);
            publicationTypeMapping.Add("Erweiterte Familientafel", ChartReportType.ExtendedFamily);

            // Reports
            publicationTypeMapping.Add("Register Report", ChartReportType.Register);
            publicationTypeMapping.Add("Rapport de registre", ChartReportType.Register);
            publicationTypeMapping.Add("Register-Bericht", ChartReportType.Register);

            publicationTypeMapping.Add("Ahnentafel Report", ChartReportType.Ahnentafel);
            publicationTypeMapping.Add("Ahnentafel", ChartReportType.Ahnentafel);
            publicationTypeMapping.Add("Vorfahren-Bericht", ChartReportType.Ahnentafel);

            publicationTypeMapping.Add("Simple Register Report", ChartReportType.LegacyRegister);
            publicationTypeMapping.Add("Einfacher Register-Bericht", ChartReportType.LegacyRegister);

            publicationTypeMapping.Add("Simple Ahnentafel Report", ChartReportType.LegacyAhnentafel);
            publicationTypeMapping.Add("Einfacher Vorfahren-Bericht", ChartReportType.LegacyAhnentafel);

            publicationTypeMapping.Add("Calendar Report", ChartReportType.Calendar);
            publicationTypeMapping.Add("Kalender", ChartReportType.Calendar);


            publicationTypeMapping.Add("Text Item", ChartReportType.TextItem);
            publicationTypeMapping.Add("Smart Story (Text Item)", ChartReportType.TextItem);
            publicationTypeMapping.Add("Textelement", ChartReportType.TextItem);

            publicationTypeMapping.Add("Title Page", ChartReportType.TitlePage);
            publicationTypeMapping.Add("Titelseite", ChartReportType.TitlePage);

            publicationTypeMapping.Add("Table of Contents", ChartReportType.TableOfContents);
            publicationTypeMapping.Add("Inhaltsverzeichnis", ChartReportType.TableOfContents);

            publicationTypeMapping.Add("Place Holder", ChartReportType.PlaceHolder);
            publicationTypeMapping.Add("Platzhalter", ChartReportType.PlaceHolder);


            publicationTypeMapping.Add("Index", ChartReportType.Index);

            publicationTypeMapping.Add("Custom Report", ChartReportType.Custom);
            publicationTypeMapping.Add("Rapport personnalisé", ChartReportType.Custom);
            publicationTypeMapping.Add("Benutzerdefinierte Liste", ChartReportType.Custom);

            publicationTypeMapping.Add("LDS Ordinances", ChartReportType.LDSOrdinance);
            publicationTypeMapping.Add("Ordonnances LDS", ChartReportType.LDSOrdinance);
            publicationTypeMapping.Add("HLT Handlungen", ChartReportType.LDSOrdinance);

            // Reports
            // individual report
            publicationTypeMapping.Add("Individual Report", ChartReportType.Individual);
            publicationTypeMapping.Add("Rapport individuel", ChartReportType.Individual);
            publicationTypeMapping.Add("Liste zur Einzelperson", ChartReportType.Individual);

            publicationTypeMapping.Add("Research Note Report", ChartReportType.ResearchNote);
            publicationTypeMapping.Add("Rapport des notes de recherche", ChartReportType.ResearchNote);
            publicationTypeMapping.Add("Forschungsnotizliste", ChartReportType.ResearchNote);

            publicationTypeMapping.Add("Task List", ChartReportType.TaskList);
            publicationTypeMapping.Add("Liste des tâches", ChartReportType.TaskList);
            publicationTypeMapping.Add("Aufgabenliste", ChartReportType.TaskList);

            publicationTypeMapping.Add("Family Group Sheet", ChartReportType.FamilyGroupSheet);
            publicationTypeMapping.Add("Groupe familial", ChartReportType.FamilyGroupSheet);
            publicationTypeMapping.Add("Familienblatt", ChartReportType.FamilyGroupSheet);

            publicationTypeMapping.Add("Family View", ChartReportType.FamilyView);
            publicationTypeMapping.Add("Afficher familial", ChartReportType.FamilyView);
            publicationTypeMapping.Add("Familienansicht", ChartReportType.FamilyView);

            publicationTypeMapping.Add("Kinship Report", ChartReportType.Kinship);
            publicationTypeMapping.Add("Rapport de parenté", ChartReportType.Kinship);
            publicationTypeMapping.Add("Verwandtschaftsliste", ChartReportType.Kinship);

            publicationTypeMapping.Add("Marriage Report", ChartReportType.Marriage);
            publicationTypeMapping.Add("Rapport des mariages", ChartReportType.Marriage);
            publicationTypeMapping.Add("Eheliste", ChartReportType.Marriage);

            publicationTypeMapping.Add("Outline Descendant Report", ChartReportType.OutlineDescendant);
            publicationTypeMapping.Add("Rapport de descendance indenté", ChartReportType.OutlineDescendant);
            publicationTypeMapping.Add("Nachfahrenliste", ChartReportType.OutlineDescendant);

            publicationTypeMapping.Add("Parentage Report", ChartReportType.Parentage);
            publicationTypeMapping.Add("Rapport de parentèle", ChartReportType.Parentage);
            publicationTypeMapping.Add("Elternliste", ChartReportType.Parentage);

            publicationTypeMapping.Add("Place Usage Report", ChartReportType.PlaceUsage);
            publicationTypeMapping.Add("Rapport d'utilisation des lieux", ChartReportType.PlaceUsage);
            publicationTypeMapping.Add("Ortsbenutzung", ChartReportType.PlaceUsage);

            publicationTypeMapping.Add("Media Item", ChartReportType.MediaItem);
            publicationTypeMapping.Add("Média individuel", ChartReportType.MediaItem);
            publicationTypeMapping.Add("Medienelement", ChartReportType.MediaItem);

            publicationTypeMapping.Add("Media Usage Report", ChartReportType.MediaUsage);
            publicationTypeMapping.Add("Rapport d'utilisation des médias", ChartReportType.MediaUsage);
            publicationTypeMapping.Add("Medienbenutzung", ChartReportType.MediaUsage);

            publicationTypeMapping.Add("Photo Album", ChartReportType.PhotoAlbum);
            publicationTypeMapping.Add("Album photo", ChartReportType.PhotoAlbum);
            publicationTypeMapping.Add("Fotoalbum", ChartReportType.PhotoAlbum);

            publicationTypeMapping.Add("Source Bibliography", ChartReportType.SourceBibliography);
            publicationTypeMapping.Add("Bibliographie des sources", ChartReportType.SourceBibliography);
            publicationTypeMapping.Add("Quellenbibliografie", ChartReportType.SourceBibliography);

            publicationTypeMapping.Add("Documented Facts", ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add("Faits documentés", ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add("Dokumentierte Fakten", ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add("Undocumented Facts", ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add("Faits sans documentés", ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add("Undokumentierte Fakten", ChartReportType.DocumentedFacts);

            publicationTypeMapping.Add("Source Usage Report", ChartReportType.SourceUsage);
            publicationTypeMapping.Add("Rapport d'utilisation des sources", ChartReportType.SourceUsage);
            publicationTypeMapping.Add("Quellenbenutzung", ChartReportType.SourceUsage);

            publicationTypeMapping.Add("Create a Professionally Printed Book Online", ChartReportType.AncestryPressStart);
            publicationTypeMapping.Add("Erstellen Sie ein professionell gestaltetes Buch online", ChartReportType.AncestryPressStart);

            publicationTypeMapping.Add("Go to Existing Online Projects", ChartReportType.AncestryPressExisting);
            publicationTypeMapping.Add("Zu vorhandenen Online-Projekten wechseln", ChartReportType.AncestryPressExisting);

            publicationTypeMapping.Add("Genealogy Book", ChartReportType.GenealogyBookStart);
            publicationTypeMapping.Add("Genealogiebuch", ChartReportType.GenealogyBookStart);

            // additional
            publicationTypeMapping.Add("Data Errors Report", ChartReportType.DataErrors);
            publicationTypeMapping.Add("Datenfehlerliste", ChartReportType.DataErrors);

            publicationTypeMapping.Add("Timeline Report", ChartReportType.Timeline);
            publicationTypeMapping.Add("Zeitleistenbericht", ChartReportType.Timeline);

            // more
            publicationTypeMapping.Add("Descendant Report", ChartReportType.DescendantReport);

            publicationTypeMapping.Add("Surname Report", ChartReportType.Surname);

            // legacy
            publicationTypeMapping.Add("Fan Chart", ChartReportType.FanChart);

            // token match
            publicationTypeMapping.Add(ChartReportType.AllInOne.ToString(), ChartReportType.AllInOne);
            // Together with the display entries "Ahnentafel" and "Index", these name-keyed entries
            // give every member except Undefined a key equal to its own name. So a value that has
            // already been tokenized maps back to itself.
            publicationTypeMapping.Add(ChartReportType.AncestryPressExisting.ToString(), ChartReportType.AncestryPressExisting);
            publicationTypeMapping.Add(ChartReportType.AncestryPressStart.ToString(), ChartReportType.AncestryPressStart);
            publicationTypeMapping.Add(ChartReportType.Bowtie.ToString(), ChartReportType.Bowtie);
            publicationTypeMapping.Add(ChartReportType.Calendar.ToString(), ChartReportType.Calendar);
            publicationTypeMapping.Add(ChartReportType.Custom.ToString(), ChartReportType.Custom);
            publicationTypeMapping.Add(ChartReportType.DataErrors.ToString(), ChartReportType.DataErrors);
            publicationTypeMapping.Add(ChartReportType.Descendant.ToString(), ChartReportType.Descendant);
            publicationTypeMapping.Add(ChartReportType.DescendantReport.ToString(), ChartReportType.DescendantReport);
            publicationTypeMapping.Add(ChartReportType.DocumentedFacts.ToString(), ChartReportType.DocumentedFacts);
            publicationTypeMapping.Add(ChartReportType.ExtendedFamily.ToString(), ChartReportType.ExtendedFamily);
            publicationTypeMapping.Add(ChartReportType.FamilyGroupSheet.ToString(), ChartReportType.FamilyGroupSheet);
            publicationTypeMapping.Add(ChartReportType.FamilyView.ToString(), ChartReportType.FamilyView);
            publicationTypeMapping.Add(ChartReportType.Fan180.ToString(), ChartReportType.Fan180);
            publicationTypeMapping.Add(ChartReportType.Fan360.ToString(), ChartReportType.Fan360);
            publicationTypeMapping.Add(ChartReportType.FanChart.ToString(), ChartReportType.FanChart);
            publicationTypeMapping.Add(ChartReportType.GenealogyBookStart.ToString(), ChartReportType.GenealogyBookStart);
            publicationTypeMapping.Add(ChartReportType.Horizontal_Hourglass.ToString(), ChartReportType.Horizontal_Hourglass);
            publicationTypeMapping.Add(ChartReportType.Hourglass.ToString(), ChartReportType.Hourglass);
            publicationTypeMapping.Add(ChartReportType.IndexOfIndividuals.ToString(), ChartReportType.IndexOfIndividuals);
            publicationTypeMapping.Add(ChartReportType.Individual.ToString(), ChartReportType.Individual);
            publicationTypeMapping.Add(ChartReportType.Kinship.ToString(), ChartReportType.Kinship);
            publicationTypeMapping.Add(ChartReportType.LDSOrdinance.ToString(), ChartReportType.LDSOrdinance);
            publicationTypeMapping.Add(ChartReportType.LegacyAhnentafel.ToString(), ChartReportType.LegacyAhnentafel);
            publicationTypeMapping.Add(ChartReportType.LegacyRegister.ToString(), ChartReportType.LegacyRegister);
            publicationTypeMapping.Add(ChartReportType.Marriage.ToString(), ChartReportType.Marriage);
            publicationTypeMapping.Add(ChartReportType.MediaItem.ToString(), ChartReportType.MediaItem);
            publicationTypeMapping.Add(ChartReportType.MediaUsage.ToString(), ChartReportType.MediaUsage);
            publicationTypeMapping.Add(ChartReportType.OutlineDescendant.ToString(), ChartReportType.OutlineDescendant);
            publicationTypeMapping.Add(ChartReportType.Parentage.ToString(), ChartReportType.Parentage);
            publicationTypeMapping.Add(ChartReportType.Pedigree.ToString(), ChartReportType.Pedigree);
            publicationTypeMapping.Add(ChartReportType.PhotoAlbum.ToString(), ChartReportType.PhotoAlbum);
            publicationTypeMapping.Add(ChartReportType.PlaceHolder.ToString(), ChartReportType.PlaceHolder);
            publicationTypeMapping.Add(ChartReportType.PlaceUsage.ToString(), ChartReportType.PlaceUsage);
            publicationTypeMapping.Add(ChartReportType.Register.ToString(), ChartReportType.Register);
            publicationTypeMapping.Add(ChartReportType.Relationship.ToString(), ChartReportType.Relationship);
            publicationTypeMapping.Add(ChartReportType.ResearchNote.ToString(), ChartReportType.ResearchNote);
            publicationTypeMapping.Add(ChartReportType.SourceBibliography.ToString(), ChartReportType.SourceBibliography);
            publicationTypeMapping.Add(ChartReportType.SourceUsage.ToString(), ChartReportType.SourceUsage);
            publicationTypeMapping.Add(ChartReportType.Story.ToString(), ChartReportType.Story);
            publicationTypeMapping.Add(ChartReportType.Surname.ToString(), ChartReportType.Surname);
            publicationTypeMapping.Add(ChartReportType.TableOfContents.ToString(), ChartReportType.TableOfContents);
            publicationTypeMapping.Add(ChartReportType.TaskList.ToString(), ChartReportType.TaskList);
            publicationTypeMapping.Add(ChartReportType.TextItem.ToString(), ChartReportType.TextItem);
            publicationTypeMapping.Add(ChartReportType.Timeline.ToString(), ChartReportType.Timeline);
            publicationTypeMapping.Add(ChartReportType.TitlePage.ToString(), ChartReportType.TitlePage);
            publicationTypeMapping.Add(ChartReportType.Tree.ToString(), ChartReportType.Tree);
            publicationTypeMapping.Add(ChartReportType.UnDocumentedFacts.ToString(), ChartReportType.UnDocumentedFacts);
            publicationTypeMapping.Add(ChartReportType.Vertical_Pedigree.ToString(), ChartReportType.Vertical_Pedigree);
        }

        /// <summary>
        /// Turns a publication label into its enum value by exact dictionary lookup. Unknown labels
        /// give Undefined and do not throw. For example, "Tableau de parenté" gives Relationship,
        /// "Rapport de parenté" gives Kinship and "pedigree chart" (lower case) gives Undefined. A
        /// null argument makes ContainsKey throw ArgumentNullException, so callers must pass a
        /// string.
        /// </summary>
        public static ChartReportType MapDisplayableType(string type)
        {
            // Undefined is the not-found result that callers compare against.
            ChartReportType reportType = ChartReportType.Undefined;

            if (publicationTypeMapping.ContainsKey(type))
            {
                reportType = publicationTypeMapping[type];
            }

            return reportType;
        }

        /// <summary>
        /// Returns the enum member name for a label, or null when the label is unknown. For
        /// example, "Sanduhrtafel" maps to Hourglass and returns "Hourglass". Passing "Hourglass"
        /// again also returns "Hourglass", because enum names are keys too, so running the
        /// publication fix-up twice leaves tokens unchanged. FixPublicationInDatabase treats null
        /// or empty as "leave the value alone".
        /// </summary>
        public static string TokenizePublicationType(string s)
        {
            ChartReportType reportType = MapDisplayableType(s);

            if (reportType != ChartReportType.Undefined)
            {
                // The mapped value is always a named member, so GetName gives its declared name
                // here and not null.
                return Enum.GetName(typeof(ChartReportType), reportType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The member names, not their numbers, are what FixPublicationInDatabase writes into the
        /// Type column and the XML. The name-keyed dictionary entries also come from ToString.
        /// Renaming a member therefore changes the stored tokens and the lookup keys, while
        /// reordering members does not change the strings written here. Undefined is pinned to 0,
        /// and the other members take the following values in declaration order.
        /// </summary>
        public enum ChartReportType
        {
            Undefined = 0,
            Relationship,
            Register,
            Ahnentafel,
            LegacyRegister,
            LegacyAhnentafel,
            Individual,
            Calendar,
            TextItem,
            TitlePage,
            TableOfContents,
            Index,
            PlaceHolder,
            Custom,
            ResearchNote,
            LDSOrdinance,
            TaskList,
            FamilyGroupSheet,
            FamilyView,
            Kinship,
            Marriage,
            Parentage,
            OutlineDescendant,
            PlaceUsage,
            MediaItem,
            PhotoAlbum,
            MediaUsage,
            SourceUsage,
            SourceBibliography,
            DocumentedFacts,
            DataErrors,
            DescendantReport,
            Surname,
            Pedigree,
            Descendant,
            Hourglass,
            Vertical_Pedigree,
            Horizontal_Hourglass,
            Bowtie,
            Fan180,
            Fan360,
            ExtendedFamily,
            Tree,
            AncestryPressStart,
            AncestryPressExisting,
            GenealogyBookStart,
            Timeline,
            FanChart,
            Story,
            AllInOne,
            IndexOfIndividuals,
            UnDocumentedFacts
        }

        /// <summary>
        /// File descriptor this converter starts from, built from the number 20100406.
        /// </summary>
        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20100406, 0); }
        }

        /// <summary>
        /// Descriptor reached after conversion; its number is the same one Convert writes with
        /// UpdateFileVersion at the end.
        /// </summary>
        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20110721, 0); }
        }

        /// <summary>
        /// Password that Convert passes to Open; it is the same Password1 later given to
        /// PackDatabase.
        /// </summary>
        public override string ConverterPassword
        {
            get { return FileConverter20100406To20110721.Password1; }
        }

        /// <summary>
        /// Runs the whole upgrade in a fixed order. Columns are appended first, so FactType already
        /// has CreateDate/UpdateDate when the new fact types are inserted. Fact and Person are each
        /// copied into a temporary table, dropped and replaced. The file version is stamped only
        /// after every earlier step has returned.
        /// </summary>
        public override void Convert(string filename)
        {
            // Taken once, so every copied Fact and Person row gets the same CreateDate and
            // UpdateDate. The new fact types read DateTime.Now on their own instead.
            DateTime now = DateTime.Now;

            // Must come before any step below, since all of them work through the Database opened
            // here.
            Open(filename, ConverterPassword);

            // add support for last modified date
            new VistaDB.VistaDBTable(Database, "Category").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
                );
            new VistaDB.VistaDBTable(Database, "ChildRelationship").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
                );
            // Kept in a variable because the same table object is opened later to insert the new
            // fact types. SentenceFormat is added as NChar of length 1001 along with the two
            // timestamps.
            VistaDB.VistaDBTable factType = new VistaDB.VistaDBTable(Database, "FactType");
            factType.AppendColumns(
                new VistaDBNewColumn("SentenceFormat", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "FileCategoryRel").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
                );
            // HistoryList and Task get only UpdateDate, not CreateDate, unlike the other tables
            // here.
            new VistaDB.VistaDBTable(Database, "HistoryList").AppendColumns(
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
                );
            new VistaDB.VistaDBTable(Database, "MasterSource").AppendColumns(
                new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "MediaFile").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "MediaLink").AppendColumns(
                new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Place").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Relationship").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Repository").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Setting").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Source").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "Task").AppendColumns(
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "TaskCategory").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );
            new VistaDB.VistaDBTable(Database, "TaskCategoryRel").AppendColumns(
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );

            // rebuild the fact table with text dates
            if (Database.IsTableExist("TEMP_Fact"))
            {
                // Removing any TEMP_Fact already present lets CreateNew below build that table
                // from nothing.
                Database.DropTableInstantly("TEMP_Fact");
            }
            // Fact is rebuilt by copying every row into TEMP_Fact with the new schema, then
            // dropping Fact and renaming the copy.
            VistaDB.VistaDBTable fact = new VistaDB.VistaDBTable(Database, "Fact");
            VistaDB.VistaDBTable tempFact = new VistaDB.VistaDBTable(Database, "TEMP_Fact");
            tempFact.CreateNew();
            tempFact.CreateColumn("ID", VistaDBType.Int32, 0, true);
            tempFact.CreateColumn("LinkID", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("LinkTableID", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("FactTypeID", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("Private", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("Preferred", VistaDBType.Int32, 0, false);
            // One text column, up to 255 characters, replaces the AssertionDate1/AssertionDate2
            // integer pair; its content comes from EncodeDate.
            tempFact.CreateColumn("Date", VistaDBType.NChar, 255, false);
            tempFact.CreateColumn("PlaceID", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("Text", VistaDBType.NChar, 1001, false);
            tempFact.CreateColumn("MediaLinkedCounts", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("SourceLinkedCounts", VistaDBType.Int32, 0, false);
            tempFact.CreateColumn("CreateDate", VistaDBType.DateTime, 0, false);
            tempFact.CreateColumn("UpdateDate", VistaDBType.DateTime, 0, false);
            tempFact.CreateFinalize();
            // Both tables are opened before copying. Filter and scope are cleared so the walk from
            // First to EndOfSet visits every Fact row, not a filtered subset.
            fact.Open();
            tempFact.Open();
            fact.ClearFilter();
            fact.ClearScope();
            fact.First();
            while (!fact.EndOfSet())
            {
                tempFact.Insert();
                tempFact.PutInt32("ID", fact.GetInt32("ID"));
                tempFact.PutInt32("LinkID", fact.GetInt32("LinkID"));
                tempFact.PutInt32("LinkTableID", fact.GetInt32("LinkTableID"));
                tempFact.PutInt32("FactTypeID", fact.GetInt32("FactTypeID"));
                tempFact.PutInt32("Private", fact.GetInt32("Private"));
                tempFact.PutInt32("Preferred", fact.GetInt32("Preferred"));
                // The stored integers are cast to uint for EncodeDate. In an unchecked context a
                // negative value wraps, so -1 becomes 4294967295 and is written in that decimal
                // form.
                int dateBegin = fact.GetInt32("AssertionDate1");
                uint dateEnd = (uint)fact.GetInt32("AssertionDate2");
                string date = EncodeDate((uint)dateBegin, dateEnd);
                // When both halves are zero, EncodeDate returns null, and Date is not set for that
                // row.
                if (!String.IsNullOrEmpty(date))
                {
                    tempFact.PutString("Date", date);
                }
                // AssertionPlaceID and AssertionText carry over under their new names, PlaceID and
                // Text.
                tempFact.PutInt32("PlaceID", fact.GetInt32("AssertionPlaceID"));
                tempFact.PutString("Text", fact.GetString("AssertionText"));
                tempFact.PutInt32("MediaLinkedCounts", fact.GetInt32("MediaLinkedCounts"));
                tempFact.PutInt32("SourceLinkedCounts", fact.GetInt32("SourceLinkedCounts"));
                tempFact.PutDateTime("CreateDate", now);
                tempFact.PutDateTime("UpdateDate", now);
                tempFact.Post();
                fact.Next();
            }
            // Fact is closed before it is dropped, and dropped before the rename, because the name
            // must be free for TEMP_Fact to take it.
            fact.Close();
            Database.DropTableInstantly("Fact");
            tempFact.RenameTable("Fact");
            tempFact.Close();

            // rebuild the person table with text dates
            if (Database.IsTableExist("TEMP_People"))
            {
                // Same clean-up as for TEMP_Fact, so CreateNew starts without a table of that
                // name.
                Database.DropTableInstantly("TEMP_People");
            }
            // Person goes through the same copy, drop and rename rebuild. Its birth, death and
            // marriage integer pairs each become one text date column.
            VistaDB.VistaDBTable person = new VistaDB.VistaDBTable(Database, "Person");
            VistaDB.VistaDBTable tempPerson = new VistaDB.VistaDBTable(Database, "TEMP_People");
            tempPerson.CreateNew();
            tempPerson.CreateColumn("ID", VistaDBType.Int32, 0, true);
            tempPerson.CreateColumn("PersonGUID", VistaDBType.NChar, 40, false);
            tempPerson.CreateColumn("Private", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("Name", VistaDBType.NChar, 475, false);
            tempPerson.CreateColumn("LastNameFirst", VistaDBType.NChar, 475, false);
            tempPerson.CreateColumn("NameFactID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("Sex", VistaDBType.NChar, 10, false);
            tempPerson.CreateColumn("SexFactID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("BirthDate", VistaDBType.NChar, 255, false);
            tempPerson.CreateColumn("BirthPlace", VistaDBType.NChar, 1001, false);
            tempPerson.CreateColumn("BirthPlaceID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("BirthFactID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("DeathDate", VistaDBType.NChar, 255, false);
            tempPerson.CreateColumn("DeathPlace", VistaDBType.NChar, 1001, false);
            tempPerson.CreateColumn("DeathPlaceID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("DeathFactID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("MarriageDate", VistaDBType.NChar, 255, false);
            tempPerson.CreateColumn("MarriagePlace", VistaDBType.NChar, 1001, false);
            tempPerson.CreateColumn("MarriagePlaceID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("MarriageFactID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("PreferredRelID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("PreferredChildRelID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("PreferredMediaFileID", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("MediaLinkedCounts", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("LinkedCounts", VistaDBType.Int32, 0, false);
            tempPerson.CreateColumn("CreateDate", VistaDBType.DateTime, 0, false);
            tempPerson.CreateColumn("UpdateDate", VistaDBType.DateTime, 0, false);
            tempPerson.CreateFinalize();
            person.Open();
            person.ClearFilter();
            person.ClearScope();
            person.First();
            while (!person.EndOfSet())
            {
                tempPerson.Insert();
                tempPerson.PutInt32("ID", person.GetInt32("ID"));
                tempPerson.PutString("PersonGUID", person.GetString("PersonGUID"));
                tempPerson.PutInt32("Private", person.GetInt32("Private"));
                tempPerson.PutString("Name", person.GetString("Name"));
                tempPerson.PutString("LastNameFirst", person.GetString("LastNameFirst"));
                tempPerson.PutInt32("NameFactID", person.GetInt32("NameFactID"));
                tempPerson.PutString("Sex", person.GetString("Sex"));
                tempPerson.PutInt32("SexFactID", person.GetInt32("SexFactID"));
                // Birth date pair is encoded like the fact dates. For example, 5 and 7 give "5:7",
                // and 5 and 0 give "5".
                int birthBegin = person.GetInt32("BirthDate1");
                uint dateEnd = (uint)person.GetInt32("BirthDate2");
                string date = EncodeDate((uint)birthBegin, dateEnd);
                if (!String.IsNullOrEmpty(date))
                {
                    tempPerson.PutString("BirthDate", date);
                }
                tempPerson.PutString("BirthPlace", person.GetString("BirthPlace"));
                tempPerson.PutInt32("BirthPlaceID", person.GetInt32("BirthPlaceID"));
                tempPerson.PutInt32("BirthFactID", person.GetInt32("BirthFactID"));
                // dateEnd and date are reused for the death pair and later for the marriage pair,
                // and each is reassigned before use.
                int deathBegin = person.GetInt32("DeathDate1");
                dateEnd = (uint)person.GetInt32("DeathDate2");
                date = EncodeDate((uint)deathBegin, dateEnd);
                if (!String.IsNullOrEmpty(date))
                {
                    tempPerson.PutString("DeathDate", date);
                }
                tempPerson.PutString("DeathPlace", person.GetString("DeathPlace"));
                tempPerson.PutInt32("DeathPlaceID", person.GetInt32("DeathPlaceID"));
                tempPerson.PutInt32("DeathFactID", person.GetInt32("DeathFactID"));
                int marriageBegin = person.GetInt32("MarriageDate1");
                dateEnd = (uint)person.GetInt32("MarriageDate2");
                date = EncodeDate((uint)marriageBegin, dateEnd);
                if (!String.IsNullOrEmpty(date))
                {
                    tempPerson.PutString("MarriageDate", date);
                }
                tempPerson.PutString("MarriagePlace", person.GetString("MarriagePlace"));
                tempPerson.PutInt32("MarriagePlaceID", person.GetInt32("MarriagePlaceID"));
                tempPerson.PutInt32("MarriageFactID", person.GetInt32("MarriageFactID"));
                tempPerson.PutInt32("PreferredRelID", person.GetInt32("PreferredRelID"));
                tempPerson.PutInt32("PreferredChildRelID", person.GetInt32("PreferredChildRelID"));
                tempPerson.PutInt32("PreferredMediaFileID", person.GetInt32("PreferredMediaFileID"));
                tempPerson.PutInt32("MediaLinkedCounts", person.GetInt32("MediaLinkedCounts"));
                tempPerson.PutInt32("LinkedCounts", person.GetInt32("LinkedCounts"));
                tempPerson.PutDateTime("CreateDate", now);
                tempPerson.PutDateTime("UpdateDate", now);
                tempPerson.Post();
                person.Next();
            }
            person.Close();
            // Same drop-then-rename order as for Fact, so Person keeps its name with the new
            // columns.
            Database.DropTableInstantly("Person");
            tempPerson.RenameTable("Person");
            tempPerson.Close();

            // new fact types
            factType.Open();
            // Three fact types are inserted with fixed IDs 89, 90 and 91 and tags _DEST, _ORIG and
            // _ORDI. Their names come from the Resources strings.
            factType.Insert();
            factType.PutInt32("ID", 89);
            factType.PutString("Name", Resources.FactLabel__DEST);
            factType.PutInt32("FactCategory", 0);
            factType.PutInt32("FactClass", 257);
            factType.PutString("Tag", "_DEST");
            // CreateDate and UpdateDate were appended to FactType at the start of Convert, so in
            // this flow each of these checks finds the column.
            if (factType.ColumnExists("CreateDate"))
            {
                factType.PutDateTime("CreateDate", DateTime.Now);
            }
            if (factType.ColumnExists("UpdateDate"))
            {
                factType.PutDateTime("UpdateDate", DateTime.Now);
            }
            factType.Post();
            factType.Insert();
            factType.PutInt32("ID", 90);
            factType.PutString("Name", Resources.FactLabel__ORIG);
            factType.PutInt32("FactCategory", 0);
            factType.PutInt32("FactClass", 257);
            factType.PutString("Tag", "_ORIG");
            if (factType.ColumnExists("CreateDate"))
            {
                factType.PutDateTime("CreateDate", DateTime.Now);
            }
            if (factType.ColumnExists("UpdateDate"))
            {
                factType.PutDateTime("UpdateDate", DateTime.Now);
            }
            factType.Post();
            factType.Insert();
            factType.PutInt32("ID", 91);
            factType.PutString("Name", Resources.FactLabel__ORDI);
            factType.PutInt32("FactCategory", 0);
            factType.PutInt32("FactClass", 263);
            factType.PutString("Tag", "_ORDI");
            if (factType.ColumnExists("CreateDate"))
            {
                factType.PutDateTime("CreateDate", DateTime.Now);
            }
            if (factType.ColumnExists("UpdateDate"))
            {
                factType.PutDateTime("UpdateDate", DateTime.Now);
            }
            factType.Post();
            // Closed only after all three rows are posted.
            factType.Close();

            // Works on the same open Database. Because the method is public and static, it can
            // also be run against another database outside Convert.
            FixPublicationInDatabase(Database);

            // SourceLink gets ExternalID, NChar of length 250, plus the two timestamp columns.
            new VistaDB.VistaDBTable(Database, "SourceLink").AppendColumns(
                    new VistaDBNewColumn("ExternalID", VistaDBType.NChar, 250, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false),
                    new VistaDBNewColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false)
            );

            // track deleted items
            if (Database.IsTableExist("Deleted"))
            {
                // Any existing Deleted table is dropped, so the new one is created empty with
                // exactly the three columns below.
                Database.DropTableInstantly("Deleted");
            }
            VistaDB.VistaDBTable deleted = new VistaDB.VistaDBTable(Database, "Deleted");
            deleted.CreateNew();
            deleted.CreateColumn("ItemID", VistaDBType.Int32, 0, true);
            deleted.CreateColumn("TableID", VistaDBType.Int32, 0, true);
            deleted.CreateColumn("DeleteDate", VistaDBType.DateTime, 0, true);
            deleted.CreateFinalize();

            // Rewrites the file after the schema changes. It passes Password1 and Password2 with
            // CypherType.None and keeps the database's current case sensitivity and locale.
            Database.PackDatabase(Password1, VistaDB.CypherType.None, Password2, VistaDB.CypherType.None, Database.CaseSensitive, Database.Locale, false);
            // Version stamp equal to the Target descriptor, written last before the file is
            // closed.
            Database.UpdateFileVersion(20110721);
            Close();
        }

        /// <summary>
        /// Walks every Publication row and replaces known labels with enum names in two places: the
        /// Type column, and the first Type (or reportType) element of the Xml blob. Values that do
        /// not map are left as they are. A row is posted only when one of the two changed.
        /// </summary>
        public static void FixPublicationInDatabase(VistaDB.VistaDBDatabase database)
        {
            // fixup the publications
            VistaDB.VistaDBTable publicationTable = new VistaDB.VistaDBTable(database, "Publication");
            publicationTable.Open();
            publicationTable.First();
            while (!publicationTable.EndOfSet())
            {
                // Set when the Type column or the XML is rewritten; rows with nothing to change
                // are skipped, not posted.
                bool qualifyingPost = false;

                // For example, "Tableau en sablier" becomes "Hourglass". An unknown label gives
                // null, and the Type column keeps its old text.
                String s = TokenizePublicationType(publicationTable.GetString("Type"));

                if (!String.IsNullOrEmpty(s))
                {
                    publicationTable.PutString("Type", s);
                    qualifyingPost = true;
                }

                // fix up the XML
                try
                {
                    // GetBlobString returns an empty string on any read failure, and that is
                    // skipped the same way as an empty blob.
                    s = GetBlobString(publicationTable, "Xml");
                    if (!String.IsNullOrEmpty(s))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(s);
                        // "//Type" selects the first element named Type anywhere in the document.
                        // Only when none exists is "reportType" tried. Only that one node is
                        // changed, even if more exist.
                        XmlNode xmlNode = xmlDoc.SelectSingleNode("//Type");
                        if (xmlNode == null)
                        {
                            xmlNode = xmlDoc.SelectSingleNode("//reportType");
                        }
                        // Checking the mapping first ensures the TokenizePublicationType call
                        // below returns a member name, not null.
                        if (xmlNode != null && MapDisplayableType(xmlNode.InnerText) != ChartReportType.Undefined)
                        {

                            xmlNode.InnerText = TokenizePublicationType(xmlNode.InnerText);
                            // The whole document is written back out to a string and stored
                            // through PutBlobString, replacing the old blob.
                            using (StringWriter stringWriter = new StringWriter())
                            using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                            {
                                xmlDoc.WriteTo(xmlTextWriter);
                                xmlTextWriter.Flush();
                                PutBlobString(publicationTable, "Xml", stringWriter.GetStringBuilder().ToString());
                                qualifyingPost = true;
                            }
                        }
                    }
                }
                catch
                {
                }
                // Any exception in the XML step is swallowed. A row whose XML cannot be parsed
                // keeps its old blob, but a Type column change made above is still posted.
                if (qualifyingPost)
                {
                    publicationTable.Post();
                }
                publicationTable.Next();
            }
            publicationTable.Close();
        }

        /// <summary>
        /// Packs an integer pair into text. Both zero gives null, both non-zero gives "begin:end"
        /// (5 and 7 give "5:7"), and otherwise the result is begin alone. So 5 and 0 give "5", and
        /// 0 and 7 give "0".
        /// </summary>
        private static string EncodeDate(uint begin, uint end)
        {
            if (begin == 0 && end == 0)
            {
                return null;
            }
            if (begin != 0 && end != 0)
            {
                return String.Join(":", begin, end);
            }
            return begin.ToString();
        }

        /// <summary>
        /// Stores a string as UnicodeEncoding (UTF-16 little-endian) bytes, the encoding
        /// GetBlobString decodes with; a null value sets the column to null instead.
        /// </summary>
        private static void PutBlobString(VistaDB.VistaDBTable tbl, string columnName, string value)
        {
            if (value != null)
            {
                tbl.PutBlob(columnName, new UnicodeEncoding().GetBytes(value));
            }
            else
            {
                tbl.SetNull(columnName);
            }
        }

        /// <summary>
        /// Reads the blob and decodes the first len bytes as UTF-16, with the long length cast to
        /// int. Any exception, for example from a column that holds no blob, gives an empty string,
        /// which callers treat as "no content".
        /// </summary>
        private static string GetBlobString(VistaDB.VistaDBTable tbl, string columnName)
        {
            try
            {
                byte[] buf;
                long len = tbl.GetBlob(columnName, out buf);
                return new UnicodeEncoding().GetString(buf, 0, (int)len);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
}
