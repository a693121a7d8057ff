namespace Mapbox.Unity.Map
{
	using System.Linq;
	using Mapbox.Unity.MeshGeneration.Data;
	using UnityEngine;
	using Mapbox.Unity.Map;
	using Mapbox.Unity.MeshGeneration.Factories;
	using Mapbox.Map;


	/// <summary>
	/// Layer Interface.
	/// </summary>
	public interface ILayer
    {
        /// <summary>
        /// Gets the type of the layer.
        /// </summary>
        /// <value>The type of the layer.</value>
        MapLayerType LayerType { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is layer active.
        /// </summary>
        /// <value><c>true</c> if this instance is layer active; otherwise, <c>false</c>.</value>
        bool IsLayerActive { get; }
		/// <summary>
		/// Gets the layer source.
		/// </summary>
		/// <value>The layer source.</value>
		string LayerSource { get; }
		/// <summary>
		/// Sets the layer source.
		/// </summary>
		/// <param name="source">Layer source.</param>
		void SetLayerSource(string source);
		/// <summary>
		/// Initialize with null parameters.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Initialize with parameters for custom tile factories.
		/// </summary>
		/// <param name="properties">Properties.</param>
		void Initialize(LayerProperties properties);
		/// <summary>
		/// Update the layer in runtime with datasource, type of the factory and the modifier stacks.
		/// </summary>
		/// <param name="properties">Properties.</param>
		void Update(LayerProperties properties);
		/// <summary>
		/// Remoes the layer from game as well as memory.
		/// </summary>
		void Remove();
	}
}
