/*
 * Builds the app through AppStart, which also installs on first start, then runs it.
 */
using Web;

var app = await AppStart.CreateAsync(args);
app.Run();
