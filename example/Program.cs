// Calls the procedure as another object would: example USUENC PASENC KEY NOMBRE
using System;
using GeneXus.Programs;

new aprc_cws_retornar_credenciales().execute(args[0], args[1], args[2], args[3], out long servicio, out string usuario, out string clave, out short coderror);
Console.WriteLine(servicio);
Console.WriteLine(usuario);
Console.WriteLine(clave);
Console.WriteLine(coderror);
