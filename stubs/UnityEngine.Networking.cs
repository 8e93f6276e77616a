// A stand-in for Unity's web request, not a rebuild of it: it reads the local file it is given.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sending reads the path as a local file at once, unlike Unity's asynchronous request; a
    /// failed read gives ConnectionError.
    /// </summary>
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        private readonly string path;

        private UnityWebRequest(string path) => this.path = path;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public AsyncOperation SendWebRequest()
        {
            try
            {
                downloadHandler.text = File.ReadAllText(path);
                result = Result.Success;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = Result.ConnectionError;
            }
            isDone = true;
            return new AsyncOperation();
        }

        public void Dispose() { }
    }
}
