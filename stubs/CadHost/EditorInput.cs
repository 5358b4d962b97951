// Stand-in for the CAD host's .NET API (Bricscad.EditorInput): only what the plug-in, the example
// host and the tests call. The command line is the console.
using System;
using Teigha.DatabaseServices;

namespace Bricscad.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId)
        {
            Status = status;
            ObjectId = objectId;
        }

        public PromptStatus Status { get; }
        public ObjectId ObjectId { get; }
    }

    public class Editor
    {
        readonly Database database;

        internal Editor(Database database)
        {
            this.database = database;
        }

        public void WriteMessage(string message) => Console.WriteLine(message);

        /// <summary>Reads an entity's handle from standard input; anything else cancels.</summary>
        public PromptEntityResult GetEntity(string message)
        {
            Console.WriteLine(message + ":");
            ObjectId id = database.GetObjectId((Console.ReadLine() ?? "").Trim());
            return new PromptEntityResult(id.IsNull ? PromptStatus.Cancel : PromptStatus.OK, id);
        }
    }
}
