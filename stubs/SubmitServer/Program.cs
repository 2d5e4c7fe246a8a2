// Replacement for the form-submission server that AppManager.submitURL names: POST /arSubmit.php stores the
// uploaded "file" by its ImageName under a folder (setting Submissions, submissions/ by default), and the
// other fields beside it in ImageName.txt, one name=value a line. A post without the file answers 400.
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.Create(args);
string folder = app.Configuration["Submissions"] ?? "submissions";
app.MapPost("/arSubmit.php", async (HttpRequest request) =>
{
    IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    IFormFile file = form?.Files["file"];
    if (file == null)
    {
        return Results.Text("The form has no file", statusCode: 400);
    }
    Directory.CreateDirectory(folder);
    string name = Path.Combine(folder, Path.GetFileName(form["ImageName"].ToString()));
    using (FileStream stream = File.Create(name))
    {
        await file.CopyToAsync(stream);
    }
    await File.WriteAllLinesAsync(name + ".txt", form.Select(field => field.Key + "=" + field.Value));
    return Results.Ok();
});
app.Run();
