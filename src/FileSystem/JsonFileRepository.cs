/*
 * Loads a JSON array from a single file into a list of T.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;

namespace Infrastructure.Core.FileSystem
{
    public class JsonFileRepository
    {
        private readonly string fileName;
        
        public JsonFileRepository(string fileName)
        {
            this.fileName = fileName;
        }

        public IList<T> GetAll<T>()
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                var jsonString = sr.ReadToEnd();
                // An empty file deserializes to null rather than to an empty list.
                return JsonConvert.DeserializeObject<IList<T>>(jsonString);
            }
        }

        public IList<T> TryGetAll<T>()
        {
            try
            {
                return GetAll<T>();
            }
            catch(Exception)
            {
                // Any failure, such as a missing file or malformed JSON, yields an empty list, but
                // a null returned by GetAll is passed through.
                return new List<T>();
            }
        }
    }
}
