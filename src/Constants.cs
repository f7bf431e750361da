/*
 * Supplies the download and version-check addresses, each taken from an environment variable when
 * set, else a built-in default.
 */
using System;

namespace DrataLix
{
    public static class Constants
    {
        public static readonly string DOWNLOAD_URL = Environment.GetEnvironmentVariable("PXPM_DOWNLOAD_URL") ?? "https://packages.example/downloads/pxpm.exe";
        public static readonly string VERSION_URL = Environment.GetEnvironmentVariable("PXPM_VERSION_URL") ?? "https://packages.example/downloads/version";
    }
}
