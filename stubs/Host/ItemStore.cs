// Stands in for the intranet host program: its database context, reduced to the noticeboard item
// table that the library writes to. The rows live in one JSON file, so they outlive a run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Wizdom365.DAL.EF.DAL
{
    public class NB_Item
    {
        public int ItemID { get; set; }
        public string ExternalID { get; set; }
    }

    /// <summary>
    /// Reads the file named by the environment variable NB_ItemFile (default nb_items.json in the
    /// working directory) when created; SaveChangesAsync writes every row back to it.
    /// </summary>
    public class WizdomContainer : IDisposable
    {
        private readonly string _path = Environment.GetEnvironmentVariable("NB_ItemFile") ?? "nb_items.json";

        public WizdomContainer()
        {
            NB_Item = File.Exists(_path)
                ? JsonConvert.DeserializeObject<List<NB_Item>>(File.ReadAllText(_path))
                : new List<NB_Item>();
        }

        public List<NB_Item> NB_Item { get; }

        public Task SaveChangesAsync()
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(NB_Item, Formatting.Indented));
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
