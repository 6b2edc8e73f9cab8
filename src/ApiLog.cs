/*
 * Row type for a local table of process runs, recording what ran, when, whether it succeeded, and
 * any error code and text; App and Global look these rows up by process type and name.
 */
using System;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class ApiLog
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ProcessType { get; set; }
        public string ProcessName { get; set; }
        public DateTime DateAt { get; set; }
        public bool Result { get; set; }
        public int? CodeError { get; set; }
        public string Error { get; set; }
        public int user_id { get; set; }
        //id de heat/animal/weighing/event
        public string object_id { get; set; }
    }
}
