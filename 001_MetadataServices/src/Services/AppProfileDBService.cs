/*
 * Stores and reads application tokens in a SQLite database whose file lives in the given working
 * directory. The constructor prepares the database at once: it creates the file and the AppTokens
 * table when the file is missing, or only the table for an in-memory path. The public add and
 * fetch methods first check the caller's AuthToken through MetadataRegistrableService. Only after
 * that check passes do they open the shared base-class connection, run their SQL and close it
 * again. On any exception they log it, close a still-open connection and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

using Applications.Core;
using Common;
using Common.Models;
using SecurityServices;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System.Runtime.CompilerServices;

namespace MetadataServices.Services;

public partial class AppProfileDBService : DBService
{
    /// <summary>
    /// Built from the working directory and the base class's _dbName. A null name becomes an empty
    /// string, which leaves just the working directory.
    /// </summary>
    private readonly string _dbFilePath;

    private readonly string _clsName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AppProfileDBService(string workingDir, string dbName)
        : base(workingDir, dbName)
    {
        _clsName = "AppProfileDBService";
        _dbFilePath = Path.Combine(workingDir, _dbName ?? "");
        // Runs inside the constructor, so constructing the service can create a file on disk.
        InitializeDatabase();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeDatabase()
    {
        string text = "InitializeDatabase";
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _clsName, text, null, null, null), LogLevel.Debug);
        // The in-memory name has no file to check, so only the table is created.
        if (_dbFilePath == ":memory:")
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "In-memory database selected", _clsName, text, null, null, null), LogLevel.Info);
            CreateTablesIfNotExists();
        }
        else if (!DatabaseExists(_dbFilePath))
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, _dbFilePath + " - file not available. Creating new DB file!", _clsName, text, null, null, null), LogLevel.Critical);
            CreateDatabase(_dbFilePath);
            CreateTablesIfNotExists();
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _clsName, text, null, null, null), LogLevel.Debug);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool DatabaseExists(string dbFilePath)
    {
        string text = "DatabaseExists";
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
        {
            List<Argument> args = new List<Argument>
            {
                new Argument
                {
                    Name = "dbFilePath",
                    Value = dbFilePath,
                    Type = "string"
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _clsName, text, args, null, null), LogLevel.Debug);
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _clsName, text, null, new ReturnValue
        {
            Type = "bool",
            Value = File.Exists(dbFilePath)
        }, null), LogLevel.Debug);
        // Only checks that a file exists, not that it holds the AppTokens table.
        return File.Exists(dbFilePath);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateDatabase(string dbFilePath)
    {
        string text = "CreateDatabase";
        List<Argument> args = new List<Argument>
        {
            new Argument
            {
                Name = "dbFilePath",
                Value = dbFilePath,
                Type = "string"
            }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, "Enter", _clsName, text, args, null, null), LogLevel.Critical);
        // Creates an empty file only; the table is added by the following CreateTablesIfNotExists
        // call.
        SQLiteConnection.CreateFile(dbFilePath);
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, "Exit", _clsName, text, null, null, null), LogLevel.Critical);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateTablesIfNotExists()
    {
        string text = "CreateTablesIfNotExists";
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, "Enter", _clsName, text, null, null, null), LogLevel.Critical);
        // The connection is opened just for the table creation and closed again, so each later
        // method must open its own.
        OpenConnection();
        ExecuteNonQuery(DBConstants.CreateAppTokensTableQuery);
        CloseConnection();
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, "Exit", _clsName, text, null, null, null), LogLevel.Critical);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddOrUpdateAppToken(AuthToken authToken, AppTokenDataOM token)
    {
        string text = "AddOrUpdateAppToken";
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
        {
            List<Argument> args = new List<Argument>
            {
                new Argument
                {
                    Name = "authToken",
                    Value = "***",
                    Type = "AuthToken"
                },
                new Argument
                {
                    Name = "token",
                    Value = "***",
                    Type = "AppTokenDataOM"
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _clsName, text, args, null, null), LogLevel.Debug);
        }
        // Stays false when the requestor check fails, so a rejected caller gets false without any
        // database access.
        bool flag = false;
        if (MetadataRegistrableService.Instance.InternalVerifyRequestor(authToken))
        {
            try
            {
                OpenConnection();
                // Deleting any row with the same clientId before inserting acts as an upsert,
                // leaving at most one row per TokenType.
                ExecuteNonQuery("DELETE FROM AppTokens WHERE clientId = @clientId", new SQLiteParameter("@clientId", token.TokenType));
                // Binds TokenType to clientId, TokenValue to accessToken, CreationTime to
                // refreshToken and ExpirationTime to expiresIn; redirectUri is always an empty
                // string.
                int num = ExecuteNonQuery(DBConstants.SaveAppTokenQuery, new SQLiteParameter("@clientId", token.TokenType), new SQLiteParameter("@redirectUri", ""), new SQLiteParameter("@accessToken", token.TokenValue), new SQLiteParameter("@refreshToken", token.CreationTime), new SQLiteParameter("@expiresIn", token.ExpirationTime));
                // True only when the insert reports at least one affected row; a successful delete
                // alone does not count.
                flag |= 0 < num;
                CloseConnection();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", _clsName, text, null, null, ex), LogLevel.Error);
                // The connection is closed only if one exists, so a failure before or during
                // opening does not cause a second error here.
                if (_connection != null)
                {
                    CloseConnection();
                }
                // Rethrows the original exception, so the caller never gets a false result for a
                // database failure.
                throw;
            }
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _clsName, text, null, new ReturnValue
        {
            Type = "bool",
            Value = flag
        }, null), LogLevel.Debug);
        return flag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AppTokenDataOM FetchAppToken(AuthToken authToken, string tokenType)
    {
        string text = "FetchAppToken";
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
        {
            List<Argument> args = new List<Argument>
            {
                new Argument
                {
                    Name = "tokenType",
                    Value = tokenType,
                    Type = "string"
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _clsName, text, args, null, null), LogLevel.Debug);
        }
        // Stays null when the requestor check fails; otherwise it holds whatever GetAppToken
        // returns.
        AppTokenDataOM result = null;
        if (MetadataRegistrableService.Instance.InternalVerifyRequestor(authToken))
        {
            try
            {
                OpenConnection();
                // GetAppToken runs on the connection opened just above, so it must come after
                // OpenConnection and before CloseConnection.
                result = GetAppToken(tokenType);
                CloseConnection();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", _clsName, text, null, null, ex), LogLevel.Error);
                if (_connection != null)
                {
                    CloseConnection();
                }
                throw;
            }
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Critical, "Exit", _clsName, text, null, null, null), LogLevel.Critical);
        return result;
    }
}
