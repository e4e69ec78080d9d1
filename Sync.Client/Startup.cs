/*
 * Loads the config from a file in the program's folder and wires the client's dependency-injection
 * container: the config and its presenter, a cryptor and license validator, Serilog logging, a
 * gRPC-Web sync service client and the controllers. GetServiceProvider runs the Setup extensions
 * in order and builds the provider. Only after the build does it use the registered cryptor to
 * give the SQL settings their decrypt function. The sync client adds the license token as a bearer
 * header to each call.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using Microsoft.Extensions.DependencyInjection;
using ProtoBuf.Grpc.Client;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Security.Cryptography;
using Dalroria.Core.Security.Licensing;
using Dalroria.Core.Xml;
using Dalroria.UI.Controls.RichTextBox;
using Dalroria.UI.SeriLog;
using Serilog;
using Serilog.Core;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Client.Helpers;
using Sync.Client.Views;
using Sync.Contracts;
using System;
using System.Threading.Tasks;

namespace Sync.Client
{
  public static class Startup
  {
    /// <summary>
    /// Reads the settings from the file in the program's folder and builds the services; the SQL
    /// password is kept encrypted in the settings and decrypted for the login.
    /// </summary>
    public static ServiceProvider GetServiceProvider(System.Windows.Forms.RichTextBox richTextBox, string configFileName)
    {
      // The name is resolved against the program's folder, not the working directory, so the same
      // file is found whatever directory the process starts in.
      var configFile = Path.Combine(System.Windows.Forms.Application.StartupPath, configFileName);
      Config config;
      using (var reader = new StreamReader(configFile))
        config = Serializer.Deserialize<Config>(reader);

      var services = new ServiceCollection();
      services.SetupConfiguration(config);
      services.SetupLogging(richTextBox);
      services.SetupServices(config);
      // Receives the full path built above, not the bare file name.
      services.SetupControllers(configFile);
      var provider = services.BuildServiceProvider();

      // The cryptor exists only once the provider is built, so the decrypt function can only be
      // attached at this point.
      var cryptor = provider.GetRequiredService<ICryptor>();
      // Nothing is decrypted here; the work runs each time the function is called. A null stored
      // password gives an empty SecureString. Any other value is Base64-decoded and decrypted, so
      // text that is not valid Base64 throws FormatException at call time.
      config.Sql.DecryptFunction = pwd => ToSecureString(pwd == null ? string.Empty : cryptor.Decrypt(Convert.FromBase64String(pwd)));
      return provider;
    }

    /// <summary>
    /// Copies the text character by character and then makes the result read-only, so later code
    /// cannot append to it; empty text gives an empty secure string.
    /// </summary>
    private static System.Security.SecureString ToSecureString(string text)
    {
      var result = new System.Security.SecureString();
      foreach (var c in text)
        result.AppendChar(c);
      result.MakeReadOnly();
      return result;
    }

    private static void SetupConfiguration(this IServiceCollection services, Config config)
    {
      _ = services.AddSingleton(config);
      _ = services.AddSingleton<ConfigPresenter>();
      // One cryptor instance is shared by every consumer, including the decrypt function set in
      // GetServiceProvider.
      _ = services.AddSingleton<ICryptor>(new LegacyDalroriaCryptor());
      // Built on first resolve from the embedded RSA public key and this machine's DeviceId.
      _ = services.AddSingleton(_ => new LicenseValidator(Properties.Resources.RSA_Public, DeviceId.Value));
    }

    private static void SetupLogging(this IServiceCollection services, System.Windows.Forms.RichTextBox richTextBox)
    {
      // Without a rich text box only the file logger is registered, and no IConsoleWriter is
      // registered at all.
      if (richTextBox == null)
        _ = services.AddSingleton<ILogger>(_ => CreateLogger());
      else
      {
        _ = services.AddSingleton<ILogger>(_ => CreateLogger(richTextBox));
        // The console writer writes to the same box as the log sink.
        _ = services.AddSingleton<IConsoleWriter>(_ => new ConsoleWriter(richTextBox, 400, maxTextLength: 100000));
      }

      // GetService may return null, but both branches above register ILogger, so the progress
      // writer always receives a logger.
      _ = services.AddSingleton<IProgressWriter>(provider => new ProgressWriter(provider.GetService<ILogger>()));
    }

    /// <summary>
    /// Registered as a factory, so the gRPC channel is not created until ISyncService is first
    /// resolved.
    /// </summary>
    private static void SetupServices(this IServiceCollection services, Config config) => _ = services.AddSingleton(_ => SetupSyncService(config));

    private static void SetupControllers(this IServiceCollection services, string configFile)
    {
      _ = services.AddSingleton<TaskManager>();
      _ = services.AddSingleton(provider => provider.CreateInstance<ConfigController>(configFile));
      _ = services.AddSingleton<DownloadController>();
      _ = services.AddSingleton<UploadController>();
    }

    private static Logger CreateLogger() => new LoggerConfiguration().WriteToFile().CreateLogger();

    /// <summary>
    /// Sends each event to the file, to the debug output in a time-only format, and to the rich
    /// text box.
    /// </summary>
    private static Logger CreateLogger(System.Windows.Forms.RichTextBox richTextBox) => new LoggerConfiguration()
                                                                                                .WriteToFile()
                                                                                                .WriteTo
                                                                                                .Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                                                                                                .AddRichTextProgressLogger(richTextBox, configuration => configuration.UpdatePadding = 20)
                                                                                                .CreateLogger();

    /// <summary>
    /// The path is relative, so Logs sits under the current working directory, unlike the config
    /// file. With daily rolling, Serilog inserts the date after "Log_". Each file is capped at 1
    /// GiB (1024 × 1024 × 1024 bytes).
    /// </summary>
    private static LoggerConfiguration WriteToFile(this LoggerConfiguration configuration) => configuration.WriteTo
                                                                                   .File(Path.Combine("Logs", "Log_.txt"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1024 * 1024 * 1024, rollingInterval: RollingInterval.Day);

    private static ISyncService SetupSyncService(Config config)
    {
      // The interceptor runs on every call and reads config.License.Token at that moment, so a
      // token changed after startup is used by later calls without rebuilding the client.
      CallCredentials credentials = CallCredentials.FromInterceptor((_, metadata) =>
      {
        metadata.Add("Authorization", $"Bearer {config.License.Token}");
        return Task.CompletedTask;
      });

      // The bearer credentials are combined with SSL channel credentials because gRPC sends call
      // credentials only over TLS. Calls travel as gRPC-Web through a plain HttpClientHandler.
      GrpcChannelOptions options = new()
      {
        Credentials = ChannelCredentials.Create(new SslCredentials(), credentials),
        HttpHandler = new GrpcWebHandler(GrpcWebMode.GrpcWeb, new HttpClientHandler())
      };

      // The port comes from discovery for the license provider host, and the channel addresses
      // that host over https on that port.
      GrpcConfig grpcConfig = GrpcConfig.Discover(config.License.Provider);
      GrpcChannel channel = GrpcChannel.ForAddress($"https://{config.License.Provider}:{grpcConfig.Port}", options);

      // protobuf-net.Grpc builds a code-first client for the ISyncService contract over this
      // channel.
      return GrpcClientFactory.CreateGrpcService<ISyncService>(channel);
    }
  }
}
