/*
 * Tests the MTA_SDK client and the shipped launcher settings. The call test hosts an HttpListener
 * on a free loopback port and points the static MainWindow.HTTP_SERVER_PORT at it, so
 * MTA.CallFunction reaches that listener. The other tests check how MTA_LuaArgs encodes values to
 * JSON, and that rejected values leave it unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using GarveRo;
using MTA_SDK;
using Xunit;

public class MtaSdkTests
{
    [Fact]
    public async Task CallFunctionSendsResourceFunctionAndArgumentsAndReturnsTheAnswer()
    {
        // Binding to port 0 makes the OS pick a free port; the socket is then stopped so
        // HttpListener can take that port.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        MainWindow.HTTP_SERVER_PORT = port;

        var args = new MTA_LuaArgs();
        args.AddValue("player");
        args.AddValue(7);
        // CallFunction is synchronous and waits for the answer, so it runs on another thread while
        // the test serves the request.
        var call = Task.Run(() => new MTA().CallFunction("shop", "buy", args));

        var context = await listener.GetContextAsync();
        string path = context.Request.Url!.AbsolutePath;
        string json = context.Request.QueryString["json"];
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("[\"ok\"]"));
        context.Response.Close();

        Assert.Equal("[\"ok\"]", await call);
        Assert.Equal("/shop/buy", path);
        // Strings travel base64-encoded inside the JSON array, while numbers stay plain JSON.
        Assert.Equal("[\"cGxheWVy\",7]", json);
    }

    [Fact]
    public void AddValueEncodesEachSupportedType()
    {
        var args = new MTA_LuaArgs();
        Assert.Equal("[]", args.ConvertToJSONString());

        args.AddValue("Ваня");
        args.AddValue('x');
        args.AddValue(true);
        args.AddValue(false);
        args.AddValue(-3L);
        args.AddValue(1.5);
        args.AddValue(2.25m);

        Assert.Equal("[\"0JLQsNC90Y8=\",\"eA==\",true,false,-3,1.5,2.25]", args.ConvertToJSONString());
    }

    [Fact]
    public void AddValueRejectsNullAndUnsupportedTypes()
    {
        var args = new MTA_LuaArgs();

        Assert.Equal("Argument is null", Assert.Throws<ArgumentException>(() => args.AddValue(null)).Message);
        Assert.StartsWith("Unsupported type: System.DateTime", Assert.Throws<ArgumentException>(() => args.AddValue(DateTime.Now)).Message);
        // The failed calls added nothing to the list.
        Assert.Equal("[]", args.ConvertToJSONString());
    }

    [Fact]
    public void ShippedLauncherSettingsPointAtThisMachine()
    {
        // The file is read from the test's working directory.
        var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText("new_launcher_setting.json"))!;

        Assert.Equal("127.0.0.1", settings.Ip);
        Assert.Equal(22003, settings.Port);
    }
}
