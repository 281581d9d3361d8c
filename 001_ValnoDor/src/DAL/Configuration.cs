/*
 * Configures Entity Framework code-first migrations for CALDAVIKContext and fills the database
 * with demo data after a migration run. The constructor installs a custom SQL Server generator
 * that reads a "SqlDefaultValue" column annotation. A string value becomes a database default; a
 * removed value drops the existing default constraint. Seed runs DemoUser, DemoReplays and
 * DefaultMarkers in that order, each passed to DebugHelpers.TryAndLog as its own lambda. The demo
 * rows use fixed negative ids, so DemoUser's deletes clear the previous run's rows before they are
 * written again under the same ids.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.Migrations.Utilities;
using System.Data.Entity.SqlServer;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.Models.Entities;

namespace ValnoDor.DAL
{
    /// <summary>
    /// Migrations configuration bound to CALDAVIKContext; its constructor settings and its Seed
    /// override apply whenever migrations run against that context.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<CALDAVIKContext>
    {
        public Configuration()
        {
            // The generator is registered under the SqlClient provider invariant name, so SQL
            // Server migrations pass through its annotation handling before the standard SQL is
            // produced.
            SetSqlGenerator("System.Data.SqlClient", new DefaultValueSqlServerMigrationSqlGenerator());
            // These two flags let Entity Framework apply model changes without explicit migration
            // classes, including changes that drop columns or tables holding data.
            AutomaticMigrationDataLossAllowed = true;
            AutomaticMigrationsEnabled = true;
            // ContextKey tags this configuration's rows in the migrations history table; a
            // different key would match none of the rows recorded under this one.
            ContextKey = "ValnoDor.DAL.CALDAVIKContext";
        }

        /// <summary>
        /// Entity Framework calls Seed after bringing the database to the latest migration, so
        /// every step here has to cope with rows left by an earlier run.
        /// </summary>
        protected override void Seed(CALDAVIKContext context)
        {
            // DemoUser must come first: its deletes remove the negative-id Captures, Videos and
            // ReadoutsEntities rows that DemoReplays inserts again, and it creates user -100, whom
            // the demo captures reference.
            DebugHelpers.TryAndLog(() => DemoUser(context));
            DebugHelpers.TryAndLog(() => DemoReplays(context));
            DebugHelpers.TryAndLog(() => DefaultMarkers(context));
        }

        /// <summary>
        /// Turns each JSON readout file in the DemoReplays resource folder into three rows,
        /// ReadoutsEntities, Captures and Videos, which all share one negative id. It also copies
        /// the file's thumbnail and video into the capture data folder.
        /// </summary>
        private static void DemoReplays(CALDAVIKContext context)
        {
            // Plain concatenation, so the "resources" setting has to end with a directory
            // separator; without one the path would end in "resourcesDemoReplays".
            var tourReplaysPath = ConfigurationManager.AppSettings["resources"] + "DemoReplays";

            // Files are sorted by full path in descending order, so for a.json and b.json, b gets
            // id -1 and a gets id -2.
            var replayFiles = Directory.EnumerateFiles(tourReplaysPath, "*.json", SearchOption.TopDirectoryOnly).OrderByDescending(x => x).ToList();
            // Negative ids fall inside DemoUser's "Id < 0" deletes, which remove the previous
            // run's copies before this loop writes them again.
            var demoReadoutsEntityId = -1;
            foreach (var file in replayFiles)
            {
                // Deserialized with JavaScriptSerializer; any Id in the JSON is overwritten on the
                // next line.
                var readoutEntity = new JavaScriptSerializer().Deserialize<ReadoutsEntity>(File.ReadAllText(file));
                readoutEntity.Id = demoReadoutsEntityId;

                // The extension-less name is the shared stem of the .json, .jpg and .zip files in
                // the resource folder.
                var filename = Path.GetFileNameWithoutExtension(file);

                // Destination path without an extension; ".jpg" and ".vid" are appended for the
                // two copies and reused for LocalPath and Thumbnail.
                var captureDataFolder = Path.Combine(ConfigurationManager.AppSettings["CaptureDataFolder"], filename);
                // File.Copy without the overwrite flag throws when the target exists, as on a
                // second run; any exception is caught below so the database rows are still
                // written. If the .jpg copy throws, the .zip copy is not attempted.
                try
                {
                    File.Copy(Path.Combine(tourReplaysPath, filename) + ".jpg", captureDataFolder + ".jpg");
                    // The resource .zip is stored under a .vid extension, the path the Video row
                    // records.
                    File.Copy(Path.Combine(tourReplaysPath, filename) + ".zip", captureDataFolder + ".vid");
                }
                catch { }

                // The Video row uses the same id as its capture and points at the copied .vid
                // file.
                var video = new Video()
                {
                    Id = demoReadoutsEntityId,
                    Height = 400,
                    Width = 800,
                    LocalPath = captureDataFolder + ".vid",
                    CameraSerialNumber = null,
                    CaptureId = demoReadoutsEntityId,
                };

                // Tied to the demo user and player -100 that DemoUser inserts, and to the readout
                // row with the same negative id.
                var capture = new Capture()
                {
                    Id = demoReadoutsEntityId,
                    UserId = -100,
                    PlayerId = -100,
                    Thumbnail = captureDataFolder + ".jpg",
                    ReadoutsEntityId = demoReadoutsEntityId,
                    Description = "Tour Player"
                };

                // Entity Framework does not send explicit values for identity keys, so a raw
                // insert with IDENTITY_INSERT first creates the row under the chosen id.
                // AddOrUpdate then finds that row by key and overwrites its columns with the
                // deserialized values. Each table gets its own transaction and turns
                // IDENTITY_INSERT off before committing, because SQL Server allows it on for only
                // one table per session.
                using (var transaction = context.Database.BeginTransaction())
                {
                    // Placeholder values such as the sensor bounds and distance fill the row until
                    // AddOrUpdate replaces them; MarkerIndex is set to the same negative id.
                    context.Database.ExecuteSqlCommand($"SET IDENTITY_INSERT [dbo].[ReadoutsEntities] ON; " +
                        $"insert into [dbo].[ReadoutsEntities] ([Id], [MarkerIndex], [Foot1PosX], [Foot1PosY], [Foot1Angle], [Foot2PosX], [Foot2PosY], [Foot2Angle], [PlayerWeight]," +
                        "[CreationDate], [SensorX1], [SensorX2], [SensorY1], [SensorY2], [Distance], [ReversePlates]) " +
                        $"values({demoReadoutsEntityId}, {demoReadoutsEntityId}, 0, 0, 0, 0, 0, 0, 0, " +
                        "getdate(), -210, 210, 260, -260, 5, 0)");
                    context.ReadoutsEntities.AddOrUpdate(readoutEntity);
                    context.SaveChanges();
                    // Must be switched off before Captures can be switched on in the next block.
                    context.Database.ExecuteSqlCommand("SET IDENTITY_INSERT [dbo].[ReadoutsEntities] OFF");
                    transaction.Commit();
                }

                using (var transaction = context.Database.BeginTransaction())
                {
                    // Written after the readout row, which this capture references through
                    // ReadoutsEntityId; Laterality 2 is a placeholder that AddOrUpdate replaces
                    // with the Capture object's value.
                    context.Database.ExecuteSqlCommand($"SET IDENTITY_INSERT [dbo].[Captures] ON; " +
                        $"insert into [dbo].[Captures] ([Id], [CreationDate], [Laterality]) " +
                        $"values({demoReadoutsEntityId}, getdate(), 2)");
                    context.Captures.AddOrUpdate(capture);
                    context.SaveChanges();
                    context.Database.ExecuteSqlCommand("SET IDENTITY_INSERT [dbo].[Captures] OFF");
                    transaction.Commit();
                }

                using (var transaction = context.Database.BeginTransaction())
                {
                    // Written last because the video row names the capture through CaptureId.
                    context.Database.ExecuteSqlCommand($"SET IDENTITY_INSERT [dbo].[Videos] ON; " +
                       $"insert into [dbo].[Videos] ([Id], [Width], [Height], [CaptureId], [CreationDate]) " +
                       $"values({demoReadoutsEntityId}, 800, 400, {demoReadoutsEntityId}, getdate())");
                    context.Videos.AddOrUpdate(video);
                    context.SaveChanges();
                    context.Database.ExecuteSqlCommand("SET IDENTITY_INSERT [dbo].[Videos] OFF");
                    transaction.Commit();
                }
                // The next file gets the next lower id, for example -1, then -2, then -3.
                demoReadoutsEntityId--;
            }
        }

        /// <summary>
        /// Inserts predefined marker types 1 to 11. Each row is added only when its id is absent,
        /// so later runs keep existing rows and any edits made to them. Each Order value is the id
        /// minus one, giving 0 to 10.
        /// </summary>
        private static void DefaultMarkers(CALDAVIKContext context)
        {
            // Sent as @p0 for AppVersion; a missing setting is passed as an empty string.
            var version = ConfigurationManager.AppSettings["version"];
            // Fixed ids need IDENTITY_INSERT; the per-id NOT IN checks make the batch repeatable.
            context.Database.ExecuteSqlCommand(@"
SET IDENTITY_INSERT [dbo].[MarkerTypes] ON 
IF 1 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(1, N'Address', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 0) END
IF 2 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(2, N'Backswing', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 1) END
IF 3 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(3, N'Top Swing', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 2) END
IF 4 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(4, N'Downswing', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 3) END
IF 5 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(5, N'Impact', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 4) END
IF 6 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(6, N'Follow through', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 5) END
IF 7 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(7, N'Finish', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 6) END
IF 8 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(8, N'Max Tz Total', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 7) END
IF 9 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(9, N'Max Fz Total', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 8) END
IF 10 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(10, N'Max Fx Total', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 9) END
IF 11 NOT IN (SELECT [Id] FROM [dbo].[MarkerTypes]) BEGIN INSERT[dbo].[MarkerTypes] ([Id], [Name], [IsPredefined], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [IsEnabled], [Order]) VALUES(11, N'Max Fy Total', 1, 1, 0, getdate(), NULL, NULL, NULL, @p0, 1, 10) END
SET IDENTITY_INSERT[dbo].[MarkerTypes] OFF", version ?? string.Empty);
            // ExecuteSqlCommand has already run the batch; SaveChanges only flushes whatever the
            // context is tracking.
            context.SaveChanges();
        }

        /// <summary>
        /// Rebuilds the demo account on each run. It deletes every negative-id row in the listed
        /// tables, plus Videos and Captures linked to a negative player or user. It then inserts
        /// user -100 with local settings, a live layout and a replay layout, eight charts,
        /// twenty-four chart series, and chart and profile unit rows. Videos are deleted before
        /// Captures, and Captures before ReadoutsEntities and Users.
        /// </summary>
        private static void DemoUser(CALDAVIKContext context)
        {
            // Passed as @p0 to every AppVersion column in the batch, with an empty string when the
            // setting is absent.
            var version = ConfigurationManager.AppSettings["version"];
            // Charts -1 to -4 belong to live layout -100 and charts -5 to -8 to replay layout
            // -100, with Order values 1, 0, 3, 2 in each group. Chart -k owns series -(3k-2),
            // -(3k-1) and -3k, with Series 0, 1 and 2. For example, chart -2 owns series -4, -5
            // and -6. The Type value is 0 for charts -1 and -5, 1 for -2 and -6, 2 for -3 and -7,
            // and 3 for -4 and -8.
            context.Database.ExecuteSqlCommand(@"
delete from Charts where Id < 0
delete from ChartSeries where Id < 0
delete from ChartsUnits where Id < 0
delete from LiveLayouts where Id < 0
delete from ReplayLayouts where Id < 0
delete from ProfileUnits where Id < 0
delete from LocalSettings where Id < 0
delete from Videos where Videos.CaptureId in (select Id from Captures where PlayerId < 0 or UserId < 0)
delete from Captures where PlayerId < 0 or UserId < 0
delete from ReadoutsEntities where Id < 0
delete from Users where Id < 0

SET IDENTITY_INSERT [dbo].[Users] ON 
INSERT [dbo].[Users] ([Id], [Login], [Password], [LastLoginDate], [FirstName], [LastName], [Address], [Phone], [Gender], [Birthday], [Height], [Weight], [ShoeSize], [ImpulseLeg], [GolfLatelarity], [Handedness], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [Salt], [ToDelete]) 
VALUES (-100, N'demo@demo.example', N'oC1wM/DyR7XYPQW2hFY133Ytt9BwWxVIPHrz6K4b7Pn7PoXD97qgqY0HXWRSupk305uJwMjda+TVZACungRd+A==', NULL, N'Demo', N'MelbeLix', N'1 Example Road, Example City', N'123456789', 0, CAST(N'1998-05-16T00:00:00.000' AS DateTime), 180, 95, 45, 2, 2, 2, 1, 0, GETDATE(), NULL, NULL, NULL, @p0, N'IdsvSguijWu6+1uYBVqhHTWO+QXGg4+efGaki3DQk89FoCtJR34lvNbB9SsdwbRO/fbMpC5qFBZOBe/r6aiLRmYUQIt9CZGeGRyizdA+ahgwakQnk0ARCXPVBNH9VDUlf8C/O4a+CsXseZpPH3xGtJnDLZ1OqqBJSx82ongtDWUczMJ43Q7VBg8c7P2SiHbniKTL6fBo61/8CZ1WqNCCIg==', 0)
SET IDENTITY_INSERT [dbo].[Users] OFF

SET IDENTITY_INSERT [dbo].[LocalSettings] ON 
INSERT [dbo].[LocalSettings] ([Id], [UserId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion], [PlatesDistance], [ForcePlateType], [AllowAutoTrigger], [IsOptimalZoneEnabled]) 
VALUES (-100, -100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0, 5, 0, 0, 1)
SET IDENTITY_INSERT [dbo].[LocalSettings] OFF

INSERT [dbo].[LiveLayouts] ([Id], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ReplayLayouts] ([Id], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

SET IDENTITY_INSERT [dbo].[Charts] ON 
INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-1, 1, -100, NULL, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-2, 0, -100, NULL, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-3, 3, -100, NULL, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-4, 2, -100, NULL, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-5, 1, NULL, -100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-6, 0, NULL, -100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-7, 3, NULL, -100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[Charts] ([Id], [Order], [LiveLayoutId], [ReplayLayoutId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-8, 2, NULL, -100, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)
SET IDENTITY_INSERT [dbo].[Charts] OFF

SET IDENTITY_INSERT [dbo].[ChartSeries] ON 
INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-1, 0, 0, -1, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-2, 0, 1, -1, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-3, 0, 2, -1, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-4, 1, 0, -2, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-5, 1, 1, -2, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-6, 1, 2, -2, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-7, 2, 0, -3, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-8, 2, 1, -3, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-9, 2, 2, -3, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-10, 3, 0, -4, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-11, 3, 1, -4, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-12, 3, 2, -4, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-13, 0, 0, -5, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-14, 0, 1, -5, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-15, 0, 2, -5, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-16, 1, 0, -6, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-17, 1, 1, -6, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-18, 1, 2, -6, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-19, 2, 0, -7, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-20, 2, 1, -7, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-21, 2, 2, -7, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-22, 3, 0, -8, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-23, 3, 1, -8, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ChartSeries] ([Id], [Type], [Series], [ChartId], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-24, 3, 2, -8, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)
SET IDENTITY_INSERT [dbo].[ChartSeries] OFF

INSERT [dbo].[ChartsUnits] ([Id], [ForceUnit], [DistanceUnit], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion])
VALUES (-100, 0, 0, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)

INSERT [dbo].[ProfileUnits] ([Id], [ShoeSizeUnit], [ForceUnit], [DistanceUnit], [AvailableLocal], [AvailableOnline], [CreationDate], [LastEdit], [LastCloudUpload], [LastCloudDownload], [AppVersion]) 
VALUES (-100, 0, 0, 0, 1, NULL, GETDATE(), NULL, NULL, NULL, @p0)
", version ?? string.Empty);
            // The SQL has already run; SaveChanges only flushes tracked changes.
            context.SaveChanges();
        }

        /// <summary>
        /// Before the base generator writes SQL for an add column, alter column, create table or
        /// alter table operation, this class checks each column for a "SqlDefaultValue" annotation.
        /// A string value is copied into DefaultValueSql, so the base SQL includes that default. A
        /// null new value clears the default and first emits a statement that drops the column's
        /// existing default constraint.
        /// </summary>
        internal class DefaultValueSqlServerMigrationSqlGenerator : SqlServerMigrationSqlGenerator
        {
            private int dropConstraintCount;

            protected override void Generate(AddColumnOperation addColumnOperation)
            {
                // Runs before base.Generate so the adjusted DefaultValueSql is used and any
                // drop-constraint statement is queued ahead of the column change.
                SetAnnotatedColumn(addColumnOperation.Column, addColumnOperation.Table);
                base.Generate(addColumnOperation);
            }

            /// <summary>
            /// Same handling for altered columns; removing the annotation in a model change takes
            /// this path and drops the old default.
            /// </summary>
            protected override void Generate(AlterColumnOperation alterColumnOperation)
            {
                SetAnnotatedColumn(alterColumnOperation.Column, alterColumnOperation.Table);
                base.Generate(alterColumnOperation);
            }

            /// <summary>
            /// Every column of a new table is checked, so annotated defaults are part of the CREATE
            /// TABLE statement.
            /// </summary>
            protected override void Generate(CreateTableOperation createTableOperation)
            {
                SetAnnotatedColumns(createTableOperation.Columns, createTableOperation.Name);
                base.Generate(createTableOperation);
            }

            /// <summary>
            /// Same column handling for alter-table operations.
            /// </summary>
            protected override void Generate(AlterTableOperation alterTableOperation)
            {
                SetAnnotatedColumns(alterTableOperation.Columns, alterTableOperation.Name);
                base.Generate(alterTableOperation);
            }

            private void SetAnnotatedColumn(ColumnModel column, string tableName)
            {
                AnnotationValues value;

                // Columns without the annotation are left unchanged.
                if (column.Annotations.TryGetValue("SqlDefaultValue", out value))
                {
                    // A null new value means the annotation was removed in this change, so the
                    // default has to go.
                    if (value.NewValue == null)
                    {
                        column.DefaultValueSql = null;

                        // Writer and Statement are base-generator helpers; Statement adds the text
                        // as its own migration statement, ahead of the statement base.Generate
                        // adds afterward.
                        using (var writer = Writer())
                        {
                            writer.WriteLine(GetSqlDropConstraintQuery(tableName, column.Name));
                            Statement(writer);
                        }
                    }
                    else
                    {
                        // The annotation value must be a SQL string; any other type throws
                        // InvalidCastException here.
                        column.DefaultValueSql = (string)value.NewValue;
                    }
                }
            }

            private void SetAnnotatedColumns(IEnumerable<ColumnModel> columns, string tableName)
            {
                foreach (var column in columns)
                {
                    SetAnnotatedColumn(column, tableName);
                }
            }

            /// <summary>
            /// Expects a "schema.table" name, for example "dbo.Users" gives schema dbo and table
            /// Users. A name without a dot makes tables[1] throw IndexOutOfRangeException, and
            /// parts after a second dot are ignored.
            /// </summary>
            private string GetSqlDropConstraintQuery(string tableName, string columnName)
            {
                var tables = tableName.Split('.');
                var schema = tables[0];
                var table = tables[1];

                // Placeholders 0, 1, 5 and 8 all take the counter. With counter 0, table dbo.Users
                // and column Phone, the script reads the constraint name from
                // sys.default_constraints into @var0. It then runs ALTER TABLE dbo.[Users] DROP
                // CONSTRAINT with that name, and only when a constraint was found.
                var sql = string.Format(
                    @"DECLARE @var{0} nvarchar(128)
SELECT @var{1} = name
FROM sys.default_constraints
WHERE parent_object_id = object_id(N'{2}.[{3}]')
AND col_name(parent_object_id, parent_column_id) = '{4}';
IF @var{5} IS NOT NULL
    EXECUTE('ALTER TABLE {6}.[{7}] DROP CONSTRAINT [' + @var{8} + ']')",
                        dropConstraintCount, dropConstraintCount, schema, table, columnName, dropConstraintCount, schema, table, dropConstraintCount);

                // Incremented after formatting, so the next drop in the same script uses the next
                // variable name.
                dropConstraintCount++;

                return sql;
            }
        }
    }
}
