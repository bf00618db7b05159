-- Stand-in for the library database content.db that the PC navigation suite writes (a host
-- program that cannot be had here): only the tables and columns that GoMan reads or deletes
-- from, with a few sample rows. stubs/make-library.sh builds a library from it.
CREATE TABLE Packages (id varchar PRIMARY KEY, version varchar, type int, size int);
CREATE TABLE PackageLabels (package_id varchar, language varchar, name varchar);
CREATE TABLE PackageLocations (package_id varchar, location_name varchar, location_URL varchar);
CREATE TABLE POIPkgMetaInfos (package_id varchar, item_count int);
CREATE TABLE UserInfos (email varchar);
CREATE TABLE Devices (id varchar PRIMARY KEY, name varchar, device_type varchar);
CREATE TABLE MiscPackageMetaInfo (package_id varchar);
CREATE TABLE PackageDownLoadProcesses (package_id varchar);
CREATE TABLE PackageSubscriptions (package_id varchar);
CREATE TABLE SoftwarePkgMetaInfos (package_id varchar);
CREATE TABLE PackageDeviceType (Packageid varchar);

INSERT INTO UserInfos VALUES ('anna@example.org');
INSERT INTO UserInfos VALUES ('bernd@example.org');

INSERT INTO Devices VALUES ('D0001-4711', 'Auto', 'P4440');
INSERT INTO Devices VALUES ('D0002-0815', 'Wohnmobil', 'E4245');

-- Types: 1 Kartendaten, 2 Sonderziele, 3 Software, 6 Spracherkennung, 8 Sonderziele #1,
-- 9 Sonstiges. karte002 has no folder in the library.
INSERT INTO Packages VALUES ('karte001-0000-0000-0000-000000000000', '2011.Q4', 1, 10240);
INSERT INTO Packages VALUES ('karte002-0000-0000-0000-000000000000', '2011.Q4', 1, 20480);
INSERT INTO Packages VALUES ('poi00001-0000-0000-0000-000000000000', '6.0-100', 2, 3072);
INSERT INTO Packages VALUES ('sprach01-0000-0000-0000-000000000000', '6.0-200', 6, 4096);
INSERT INTO Packages VALUES ('sprach02-0000-0000-0000-000000000000', '6.0-201', 6, 5120);
INSERT INTO Packages VALUES ('navi0540-0000-0000-0000-000000000000', '5.4-300', 3, 6144);
INSERT INTO Packages VALUES ('navi0610-0000-0000-0000-000000000000', '6.1-301', 3, 7168);
INSERT INTO Packages VALUES ('dialer01-0000-0000-0000-000000000000', '6.0-302', 3, 1024);
INSERT INTO Packages VALUES ('sudoku01-0000-0000-0000-000000000000', '6.0-303', 3, 2048);
INSERT INTO Packages VALUES ('kreuz001-0000-0000-0000-000000000000', '6.0-400', 9, 8192);
INSERT INTO Packages VALUES ('radar001-0000-0000-0000-000000000000', '6.0-401', 9, 9216);
INSERT INTO Packages VALUES ('poi10001-0000-0000-0000-000000000000', '6.0-500', 8, 11264);

INSERT INTO PackageLabels VALUES ('karte001-0000-0000-0000-000000000000', 'de', 'Zentraleuropa');
INSERT INTO PackageLabels VALUES ('karte002-0000-0000-0000-000000000000', 'de', 'Alpenländer');
INSERT INTO PackageLabels VALUES ('poi00001-0000-0000-0000-000000000000', 'de', 'Tankstellen');
INSERT INTO PackageLabels VALUES ('sprach01-0000-0000-0000-000000000000', 'de', 'Sprachsteuerung Deutsch');
INSERT INTO PackageLabels VALUES ('sprach02-0000-0000-0000-000000000000', 'de', 'Sprachsteuerung Englisch');
INSERT INTO PackageLabels VALUES ('navi0540-0000-0000-0000-000000000000', 'de', 'GoPal Navigator (Alle Sprachen)');
INSERT INTO PackageLabels VALUES ('navi0610-0000-0000-0000-000000000000', 'de', 'GoPal Navigator (Alle Sprachen)');
INSERT INTO PackageLabels VALUES ('dialer01-0000-0000-0000-000000000000', 'de', 'Dialer');
INSERT INTO PackageLabels VALUES ('sudoku01-0000-0000-0000-000000000000', 'de', 'Sudoku');
INSERT INTO PackageLabels VALUES ('kreuz001-0000-0000-0000-000000000000', 'de', 'Kreuzungsansicht');
INSERT INTO PackageLabels VALUES ('radar001-0000-0000-0000-000000000000', 'de', 'Radarwarnungen');
INSERT INTO PackageLabels VALUES ('poi10001-0000-0000-0000-000000000000', 'de', 'Restaurants');
INSERT INTO PackageLabels VALUES ('karte001-0000-0000-0000-000000000000', 'en', 'Central Europe');

INSERT INTO PackageLocations SELECT id, '.', id || '/' FROM Packages;

INSERT INTO POIPkgMetaInfos VALUES ('poi00001-0000-0000-0000-000000000000', 1200);
INSERT INTO SoftwarePkgMetaInfos SELECT id FROM Packages WHERE type = 3;
INSERT INTO PackageDeviceType SELECT id FROM Packages;
