/*
 * Finds the repository root, starts the database program on the schema and sample scripts, then
 * starts the service on a free loopback port. After each launch it waits until the process prints
 * a line containing "listening". Both programs run from the repository root and use the test
 * build's configuration name. Call sends a JSON body, requires a success status and unwraps the
 * "<Operation>Result" property; Dispose kills both process trees.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace BrineDex.Tests
{
    // Starts the SQL Server stand-in with the schema and the sample data, then the service under Mono,
    // as the README does; both end with the tests.
    public class ServiceFixture : IDisposable
    {
        private Process objDatabase;
        private Process objService;
        private HttpClient objClient = new HttpClient();
        private string BaseAddress;

        public ServiceFixture()
        {
            string Root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "BrineDex.sln")))
            {
                // BaseDirectory ends with a separator, so without the trim GetDirectoryName would
                // return the same directory and the loop would never move upward.
                Root = Path.GetDirectoryName(Root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // For an output directory such as bin/Debug/net10.0/, the parent's name gives "Debug",
            // so both launched programs come from the same build configuration as the tests.
            string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            objDatabase = Start(Root, "dotnet", Path.Combine("stubs", "SqlServer", "bin", Configuration, "net10.0", "SqlServer.dll") + " src/BrineDex/SocietyManagement.sql src/BrineDex/SampleData.sql");
            // Port 0 lets the OS pick a free port; the listener is stopped before the service
            // starts so that the service can bind that port.
            TcpListener objPort = new TcpListener(IPAddress.Loopback, 0);
            objPort.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)objPort.LocalEndpoint).Port + "/Service1.svc";
            objPort.Stop();
            objService = Start(Root, "mono", Path.Combine("src", "BrineDex", "bin", Configuration, "net48", "BrineDex.exe") + " " + BaseAddress);
        }

        private static Process Start(string Root, string FileName, string Arguments)
        {
            ProcessStartInfo objInfo = new ProcessStartInfo(FileName, Arguments) { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardInput = true };
            Process objProcess = Process.Start(objInfo);
            objProcess.StandardInput.Close();
            string Line;
            // Blocks until the readiness line appears; a null line means the output closed first,
            // which is reported below.
            while ((Line = objProcess.StandardOutput.ReadLine()) != null && !Line.Contains("listening"))
            {
            }
            if (Line == null)
            {
                throw new InvalidOperationException(FileName + " " + Arguments + " did not start");
            }
            return objProcess;
        }

        public HttpResponseMessage Post(string Operation, string Body)
        {
            // Post does not check the status, so tests can assert on error responses such as 400.
            return objClient.PostAsync(BaseAddress + "/" + Operation, new StringContent(Body, Encoding.UTF8, "application/json")).Result;
        }

        public JsonElement Call(string Operation, string Body)
        {
            HttpResponseMessage objResponse = Post(Operation, Body);
            objResponse.EnsureSuccessStatusCode();
            // The service wraps each result, so GetData answers {"GetDataResult": ...}.
            return JsonDocument.Parse(objResponse.Content.ReadAsStringAsync().Result).RootElement.GetProperty(Operation + "Result");
        }

        public void Dispose()
        {
            objService.Kill(true);
            objDatabase.Kill(true);
        }
    }
}
