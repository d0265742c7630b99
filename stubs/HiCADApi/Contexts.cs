// Stand-in for the HiCAD API's ISD.CAD.Contexts: the context that holds the active scene.
using ISD.CAD.Creators;
using ISD.CAD.Data;

namespace ISD.CAD.Contexts
{
    public class UnconstrainedContext
    {
        public Scene ActiveScene { get; private set; }

        public View CurrentView { get; } = new View();

        /// <summary>
        /// How often EnforceRedraw was called.
        /// </summary>
        public int Redraws { get; private set; }

        public Scene NewScene(string name)
        {
            return ActiveScene = new Scene(name);
        }

        /// <summary>
        /// Adds a part built by the creator to the active scene, below parent when one is given.
        /// </summary>
        public Part CreatePart(Creator creator, Node parent = null)
        {
            var part = new Part(creator);
            ActiveScene.Nodes.Add(part);
            if (parent != null)
                part.DisplaceTo(parent);
            return part;
        }

        public void EnforceRedraw()
        {
            Redraws++;
        }
    }
}
