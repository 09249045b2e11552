using System;
using System.IO;
using System.Collections.Generic;

namespace IPCLib
{
    // lettura e scrittura di un file INI ([sezione] e chiave=valore), senza kernel32:
    // sezioni e chiavi si confrontano senza badare a maiuscole e minuscole
    public class CFileIni
    {
        public string path;

        public CFileIni(string INIPath)
        {
            path = INIPath;
        }

        // "" se il file, la sezione o la chiave non ci sono
        public string IniReadValue(string Section, string Key)
        {
            List<string> righe = LeggoRighe();
            int iRiga = CercoChiave(righe, Section, Key, out int iFineSezione);
            if (iRiga < 0)
            {
                return "";
            }
            string riga = righe[iRiga];
            return riga.Substring(riga.IndexOf('=') + 1).Trim();
        }

        // sostituisce la chiave se c'e', altrimenti la aggiunge in fondo alla sezione (o crea la sezione)
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> righe = LeggoRighe();
            int iRiga = CercoChiave(righe, Section, Key, out int iFineSezione);
            string riga = Key + "=" + Value;
            if (iRiga >= 0)
            {
                righe[iRiga] = riga;
            }
            else if (iFineSezione >= 0)
            {
                righe.Insert(iFineSezione, riga);
            }
            else
            {
                righe.Add("[" + Section + "]");
                righe.Add(riga);
            }
            File.WriteAllLines(path, righe.ToArray());
        }

        private List<string> LeggoRighe()
        {
            List<string> righe = new List<string>();
            try
            {
                righe.AddRange(File.ReadAllLines(path));
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            return righe;
        }

        // indice della riga della chiave (-1 se manca); iFineSezione: dove finisce la sezione (-1 se manca)
        private int CercoChiave(List<string> righe, string Section, string Key, out int iFineSezione)
        {
            bool bSezione = false;
            iFineSezione = -1;
            for (int i = 0; i < righe.Count; i++)
            {
                string riga = righe[i].Trim();
                if (riga.StartsWith("["))
                {
                    bSezione = String.Compare(riga.TrimStart('[').TrimEnd(']').Trim(), Section, true) == 0;
                    if (bSezione)
                    {
                        iFineSezione = i + 1;
                    }
                    continue;
                }
                if (!bSezione)
                {
                    continue;
                }
                int iUguale = riga.IndexOf('=');
                if (iUguale > 0 && String.Compare(riga.Substring(0, iUguale).Trim(), Key, true) == 0)
                {
                    return i;
                }
                if (riga != "")
                {
                    iFineSezione = i + 1;
                }
            }
            return -1;
        }
    }
}
