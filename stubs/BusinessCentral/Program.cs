// Stand-in for Business Central's web services (stubs/BusinessCentral): a plain server on
// 127.0.0.1 that computes no business logic but serves records.
// - OData: POST .../ODataV4/{Service}_{Procedure} with a JSON body answers {"value": "<string>"}.
// - SOAP: a POST whose body is a SOAP envelope answers the codeunit operation's
//   {Operation}_Result with its return_value.
// Both read the data file {Procedure}.xml from the first data folder that has it: a root element
// holding one element per record, whose child elements are the record's fields. The records kept
// are those whose fields equal the request's properties of the same name, in any case (a property
// that is null or empty, or that no record has, does not filter; a login's Password always filters,
// even when it is empty). The answer is the kept records under the
// file's root, as XML encoded in Base64; with the root attribute single="true" the first kept
// record itself is the document; with text="Field" the answer is that field's text, unencoded, or
// an empty text when no record is kept. A list with no kept record answers "-1", as Business
// Central does when it has nothing to say.
//
// Usage: BusinessCentral <port> <data folder> [<data folder>...]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace BusinessCentralStandIn;

public static class Program
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    public static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        Console.WriteLine($"BusinessCentral stand-in listening on 127.0.0.1:{args[0]}");
        string[] folders = args.Skip(1).ToArray();
        while (true)
        {
            var context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Serve(context, folders));
        }
    }

    static void Serve(HttpListenerContext context, string[] folders)
    {
        var response = context.Response;
        try
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            int odata = path.IndexOf("/ODataV4/", StringComparison.OrdinalIgnoreCase);
            string answer;
            if (odata >= 0)
            {
                string action = path.Substring(odata + "/ODataV4/".Length);
                string procedure = action.Substring(action.IndexOf('_') + 1);
                var request = new Dictionary<string, string>();
                using (var json = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body))
                    foreach (var p in json.RootElement.EnumerateObject())
                        request[p.Name] = p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.ToString();
                string value = Answer(folders, procedure, request);
                if (value == null) { response.StatusCode = 404; response.Close(); return; }
                answer = JsonSerializer.Serialize(new { value });
                response.ContentType = "application/json";
            }
            else
            {
                XElement operation = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
                var request = operation.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                string value = Answer(folders, operation.Name.LocalName, request);
                if (value == null) { response.StatusCode = 404; response.Close(); return; }
                XNamespace ns = operation.Name.Namespace;
                answer = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(ns + (operation.Name.LocalName + "_Result"),
                        new XElement(ns + "return_value", value)))).ToString(SaveOptions.DisableFormatting);
                response.ContentType = "text/xml; charset=utf-8";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            response.OutputStream.Write(bytes);
            response.Close();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            response.StatusCode = 500;
            response.Close();
        }
    }

    /// <summary>A record's field; names match as Business Central's JSON parameters do, in any case.</summary>
    static XElement Field(XElement record, string name) =>
        record.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The answer of a procedure to a request, or null when no data file serves it.</summary>
    static string Answer(string[] folders, string procedure, Dictionary<string, string> request)
    {
        string file = folders.Select(f => Path.Combine(f, procedure + ".xml")).FirstOrDefault(File.Exists);
        if (file == null) return null;
        XElement root = XDocument.Load(file).Root;
        var records = root.Elements().ToList();
        var filters = request.Where(p => (!string.IsNullOrEmpty(p.Value) || p.Key == "Password") && records.Any(r => Field(r, p.Key) != null)).ToList();
        var kept = records.Where(r => filters.All(f => Field(r, f.Key) != null
            && string.Equals(Field(r, f.Key).Value, f.Value, StringComparison.OrdinalIgnoreCase))).ToList();
        string text = (string)root.Attribute("text");
        if (text != null) return kept.Count == 0 ? "" : Field(kept[0], text)?.Value ?? "";
        if (kept.Count == 0) return "-1";
        XElement document = (string)root.Attribute("single") == "true" ? kept[0] : new XElement(root.Name, kept);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), document).Declaration + document.ToString(SaveOptions.DisableFormatting)));
    }
}
