#!/usr/bin/env python3
"""Writes sample-bundle.zip, a small repository bundle in the layout ZipFileRepository reads.

The seed package holds SampleSeed.dll: run `dotnet build example/SampleSeed` first."""
import io
import os
import struct
import zipfile
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
DATE = "2026-12-01T00:00:00"


def version(tag, text):
    major, minor, build, revision = text.split(".")
    return (f"<{tag}><Major>{major}</Major><Minor>{minor}</Minor>"
            f"<Build>{build}</Build><Revision>{revision}</Revision></{tag}>")


def array(kind, items):
    body = "".join(f"<{kind}>{item}</{kind}>" for item in items)
    return f'<?xml version="1.0" encoding="utf-8"?><ArrayOf{kind}>{body}</ArrayOf{kind}>'


def zipped(files):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
        for name, data in files.items():
            archive.writestr(name, data)
    return buffer.getvalue()


def png():
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    header = struct.pack(">IIBBBBB", 1, 1, 8, 2, 0, 0, 0)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header)
            + chunk(b"IDAT", zlib.compress(b"\x00\x20\x60\xc0")) + chunk(b"IEND", b""))


def module(module_id, name, folder, file_name, ver):
    package = (f"<FolderName>{folder}</FolderName><PackageID>{module_id}-pkg</PackageID>"
               f"<Name>{name}</Name>{version('Version', ver)}<FileName>{file_name}</FileName>")
    group = (f"{version('Version', ver)}<PublishDate>{DATE}</PublishDate>"
             f"<Packages><OnlinePackageRepositoryItem>{package}</OnlinePackageRepositoryItem></Packages>")
    return (f"<CoreModule>true</CoreModule><ModuleID>{module_id}</ModuleID><ModuleName>{name}</ModuleName>"
            f"<Versions><OnlinePackageGroup>{group}</OnlinePackageGroup></Versions>")


def main():
    files = {}
    files["CoreLibrary/CoreLibraryCatalog.XML"] = array("OnlineCoreLibraryItem", [
        f"<FileName>SampleCore.zip</FileName>{version('Version', '1.0.0.0')}<PublishDate>{DATE}</PublishDate>"
        "<LibraryName>Sample Core</LibraryName><LibraryUniqueID>sample-core</LibraryUniqueID>"
        "<ItemUniqueID>sample-core-1</ItemUniqueID><SubFolder>SampleCore</SubFolder>"])
    files["CoreLibrary/SampleCore.zip"] = zipped({
        "Sample.Core.dll": "sample core library", "Data/settings.txt": "sample core data"})

    files["EULA/EULACatalog.XML"] = array("EulaItem", [])

    files["Modules/Catalog.XML"] = array("OnlineModule", [
        module("sample-module", "Sample Module", "SampleModule", "SampleModule.zip", "1.0.0.0"),
        module("sample-settings", "Sample Settings", "SampleSettings", "SampleSettings.zip", "1.0.0.0")])
    files["Modules/PackageCatalog.XML"] = array("OnlinePackageRepositoryItem", [])
    files["Modules/SampleModule/SampleModule.zip"] = zipped({
        "package.config": array("InstallPackage", [
            "<ExtractFileName>Sample.Module.dll</ExtractFileName><ModuleName>Sample Module</ModuleName>"
            "<VersionNumber>1.0.0.0</VersionNumber><InitMode>WhenAvailable</InitMode>"
            "<AssemblyName>Sample.Module.dll</AssemblyName>"]),
        "Sample.Module.dll": "sample module"})
    files["Modules/SampleSettings/SampleSettings.zip"] = zipped({
        "settingFile.XML": '<?xml version="1.0" encoding="utf-8"?><ModuleSettingsFile>'
                           f"<Folder>SampleSettings</Folder>{version('Version', '1.0.0.0')}</ModuleSettingsFile>",
        "sample.settings": "sample settings"})

    files["Images/ImageCatalog.XML"] = array("OnlineImageItem", [
        f"<Description>Sample logo</Description><FileName>sample.png</FileName><PublishDate>{DATE}</PublishDate>"
        "<ImageGUID>sample-image</ImageGUID>"])
    files["Images/Images/sample.png"] = png()

    files["Help/HelpFileCatalog.XML"] = array("OnlineHelpItem", [
        f"<FileName>SampleHelp.zip</FileName>{version('Version', '1.0.0.0')}<PublishDate>{DATE}</PublishDate>"
        "<ModuleName>Sample Module</ModuleName><HelpFileUniqueID>sample-help</HelpFileUniqueID>"
        "<ModuleID>sample-module</ModuleID><HelpFileName>SampleHelp.txt</HelpFileName>"])
    files["Help/SampleHelp.zip"] = zipped({"SampleHelp.txt": "Sample module help"})

    shells = []
    for ver in ("1.0.0.1", "1.0.0.2"):
        shells.append(f"<PublishDate>{DATE}</PublishDate><FileName>Shell_{ver}.zip</FileName>"
                      f"{version('ShellVersion', ver)}")
        files[f"Shells/Shell_{ver}.zip"] = zipped({"PriraVik.Desktop.Client.exe": f"sample shell {ver}"})
    files["Shells/Catalog.XML"] = array("ShellRepositoryItem", shells)

    files["SEEDS/SeedList.XML"] = array("SeedItem", [
        f"<FileName>SampleSeed.zip</FileName><Description>Sample Seed</Description><SeedID>sample-seed</SeedID>"
        f"<PublishDate>{DATE}</PublishDate>"])
    with open(os.path.join(HERE, "SampleSeed", "bin", "Debug", "net48", "SampleSeed.dll"), "rb") as seed:
        files["SEEDS/SampleSeed.zip"] = zipped({"SampleSeed.dll": seed.read()})

    with open(os.path.join(HERE, "sample-bundle.zip"), "wb") as out:
        out.write(zipped(files))


if __name__ == "__main__":
    main()
