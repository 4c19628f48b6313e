@echo off
rem Collects the tool's diagnostic logs for ToolDiagnosticLogViewModel: the message logs (LogFile*.enc) and the
rem activity logs under %APPDATA%\TorlalorServiceDiagnostics go into "<folder>\<name>.zip", the two arguments that
rem ToolDiagnosticLogService passes. The exit code is 0 only when the archive was written.
set "LOGS=%APPDATA%\TorlalorServiceDiagnostics"
rem Only the logs that exist are packed: a pattern that matches no file stops Compress-Archive with an error.
powershell -NoProfile -Command "$p = @(Get-Item '%LOGS%\LogFile*.enc','%LOGS%\ActivityLog' -ErrorAction SilentlyContinue).FullName; Compress-Archive -LiteralPath $p -DestinationPath '%~1\%~2.zip' -Force; exit [int](-not $?)"
exit /b %ERRORLEVEL%
