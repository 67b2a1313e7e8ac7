/*
 * Holds process-wide database settings: Configure stores the connection string, and each read of
 * connection or unsafeConnection opens a new Npgsql connection with it. A shared lock lets callers
 * serialize work by hand.
 */
using Npgsql;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Http.Json;
using System.Text.Json;

namespace rbx2017.Web.Framework;

public static class DatabaseFramework
{
    private static readonly object Lock = new();

    /// <summary>
    /// debugReason is ignored. Each Acquire needs one Release from the same thread, because
    /// Monitor.Exit must run on the thread that entered.
    /// </summary>
    public static void AcquireConnectionMutex(string debugReason) => Monitor.Enter(Lock);

    public static void ReleaseConnectionMutex() => Monitor.Exit(Lock);

    /// <summary>
    /// Each read returns a new open connection that the caller must dispose. Task.Run with .Result
    /// blocks the calling thread until OpenAsync finishes.
    /// </summary>
    public static NpgsqlConnection connection => Task.Run(async () =>
    {
        var connection = new NpgsqlConnection(SignatureFramework.databaseKey);

        await connection.OpenAsync();

        return connection;
    }).Result;

    public static NpgsqlConnection unsafeConnection => Task.Run(async () =>
    {
        var connection = new NpgsqlConnection(SignatureFramework.databaseKey);

        await connection.OpenAsync();

        return connection;
    }).Result;

    public static List<string> tableNames { get; set; } = new List<string>();

    public static Dictionary<string, List<string>> tableToColumnMap { get; set; } = new Dictionary<string, List<string>>();
    
    /// <summary>
    /// This must run before the first connection is read, since both getters use databaseKey.
    /// </summary>
    public static void Configure(string databaseConnectionString) =>
        SignatureFramework.databaseKey = databaseConnectionString;
}
