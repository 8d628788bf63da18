#:property PublishAot=false
// Writes the binary tables of this folder from tables.json: run `dotnet run MakeTables.cs` here.
// Each row is written in its loader's order (ResourceTableData): the row count as Int32, then a number
// as Int32 and a string as Int16 length + UTF-8; a table marked encrypted is DES-encrypted with the
// loader's key.
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

const string key = "CHANGEME";
using JsonDocument doc = JsonDocument.Parse(File.ReadAllText("tables.json"));
foreach (JsonProperty table in doc.RootElement.EnumerateObject())
{
    if (table.Value.ValueKind != JsonValueKind.Object)
        continue;
    MemoryStream plain = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(plain);
    JsonElement rows = table.Value.GetProperty("rows");
    bw.Write(rows.GetArrayLength());
    foreach (JsonElement row in rows.EnumerateArray())
    {
        foreach (JsonElement cell in row.EnumerateArray())
        {
            if (cell.ValueKind == JsonValueKind.String)
            {
                byte[] text = Encoding.UTF8.GetBytes(cell.GetString());
                bw.Write((short)text.Length);
                bw.Write(text);
            }
            else
                bw.Write(cell.GetInt32());
        }
    }
    bw.Flush();
    byte[] bytes = plain.ToArray();
    if (table.Value.GetProperty("encrypted").GetBoolean())
    {
        using DES des = DES.Create();
        des.Key = Encoding.ASCII.GetBytes(key);
        des.IV = Encoding.ASCII.GetBytes(key);
        bytes = des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
    }
    File.WriteAllBytes(table.Name + ".bytes", bytes);
}
