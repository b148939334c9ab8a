{ Compiles HPTCHelp.hhp as chmcmd (fp-utils 3.2.2) does, with the same library, but stores each
  context id's page as the help viewer looks it up, relative to the project: chmcmd 3.2.2 puts the
  project's absolute folder before it, so no context id finds its page.
  In this folder: fpc -FE/tmp mkchm.pas && /tmp/mkchm   (Debian: fp-compiler, fp-units-misc) }
program mkchm;

{$mode objfpc}{$H+}

uses
  Classes, SysUtils, chmwriter, chmfilewriter;

type
  TProject = class(TChmProject)
    procedure WriteChm(AOutStream: TStream); override;
  end;

procedure TProject.WriteChm(AOutStream: TStream);
var
  Writer: TChmWriter;
  I: Integer;
begin
  Writer := TChmWriter.Create(AOutStream, False);
  Writer.OnGetFileData := @GetData;
  Writer.FilesToCompress.AddStrings(Files);
  Writer.DefaultPage := DefaultPage;
  Writer.Title := Title;
  Writer.LocaleID := LocaleID;
  for I := 0 to Files.Count-1 do
    if TChmContextNode(Files.Objects[I]).ContextNumber <> 0 then
      Writer.AddContext(TChmContextNode(Files.Objects[I]).ContextNumber, Files[I]);
  Writer.Execute;
  Writer.Free;
end;

var
  Project: TProject;
  OutStream: TFileStream;
begin
  Project := TProject.Create;
  Project.LoadFromhhp('HPTCHelp.hhp', False);
  OutStream := TFileStream.Create(Project.OutputFileName, fmCreate);
  Project.WriteChm(OutStream);
  OutStream.Free;
  Project.Free;
end.
