using SQLite;

namespace Jalvevan.Store.DataModel
{
    /// <summary>
    /// The detailed record of one test run, each section kept as a JSON string, as it is uploaded.
    /// </summary>
    public class JSONResult
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string Guid { get; set; }

        public string App { get; set; }

        public string AppVersion { get; set; }

        public string Device { get; set; }

        public string DeviceId { get; set; }

        public string User { get; set; }

        public string Config { get; set; }

        public string Start { get; set; }

        public string End { get; set; }

        public string Latency { get; set; }

        public string Download { get; set; }

        public string Upload { get; set; }

        public string PacketLoss { get; set; }

        public string Exceptions { get; set; }
    }
}
