/*
 * Plain data holder for a file server's base URL, port and version.
 */
using UnityEngine;

public class FileServer {
    public string baseUrl;
    public string port;
    public string version;
}
