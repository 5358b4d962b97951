// Stand-in for the CAD host's .NET API (Bricscad.ApplicationServices): only what the plug-in, the
// example host and the tests call.
using System;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        public event EventHandler<DocumentCollectionEventArgs> DocumentCreated;

        /// <summary>Opens a DXF drawing and makes it the active document.</summary>
        public Document Open(string fileName) => Activate(new Document(DxfReader.Read(fileName)));

        /// <summary>Starts a new empty drawing and makes it the active document.</summary>
        public Document Add() => Activate(new Document(new Database()));

        Document Activate(Document document)
        {
            MdiActiveDocument = document;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            return document;
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        public event EventHandler<CommandEventArgs> CommandEnded;

        /// <summary>Runs a command; the stand-in knows no command's work, so it only ends it.</summary>
        public void SendStringToExecute(string command)
        {
            CommandEnded?.Invoke(this, new CommandEventArgs(command.Trim().ToUpperInvariant()));
        }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }
}
