using System.ComponentModel;

namespace Mapbox.Unity.Map
{

	/// <summary>
	/// Describe different collider types available.
	/// </summary>
	public enum ColliderType
	{
		/// <summary>
		/// No collider.
		/// </summary>
		[Description("No collider.")]
		None,
		/// <summary>
		/// Box collider to the GameObject.
		/// </summary>
		[Description("Box collider addded to the GameObject.")]
		BoxCollider,
		/// <summary>
		/// Mesh collider added to the GameObject
		/// </summary>
		[Description("Mesh collider added to the GameObject.")]
		MeshCollider,
		/// <summary>
		/// Sphere collider added to the GameObject
		/// </summary>
		[Description("Sphere collider added to the GameObject.")]
		SphereCollider,
	}

	/// <summary>
	/// Describe different elevation types available.
	/// </summary>
	public enum ElevationSourceType
	{
		/// <summary>
		/// Mapbox Terrain provides digital elevation model with worldwide coverage. 
		/// </summary>
		[Description("Mapbox Terrain provides digital elevation model with worldwide coverage. ")]
		MapboxTerrain,
		/// <summary>
		/// Use custom digital elevation model tileset.
		/// </summary>
		[Description("Use custom digital elevation model tileset.")]
		Custom,
		/// <summary>
		/// Render flat terrain.
		/// </summary>
		[Description("Render flat terrain.")]
		None,
	}

	/// <summary>
	/// These enums take their int values from declaration order, and Unity serializes enum fields
	/// by that number. New members go at the end, because reordering changes the meaning of saved
	/// settings. FeatureProcessingStage comparisons also rely on this order.
	/// </summary>
	public enum ElevationLayerType
	{
		/// <summary>
		/// Render flat terrain.
		/// </summary>
		[Description("Render flat terrain with no elevation.")]
		FlatTerrain,
		/// <summary>
		/// Render terrain with elevation.
		/// </summary>
		[Description("Render terrain with elevation from the source specified.")]
		TerrainWithElevation,
		/// <summary>
		/// Render terrain with low polygon mesh.
		/// </summary>
		[Description("Render low polygon terrain with elevation from the source specified")]
		LowPolygonTerrain,
		/// <summary>
		/// Render terrain for a globe.
		/// </summary>
		[Description("Render terrain with no elevation for a globe.")]
		GlobeTerrain
	}

	/// <summary>
	/// Defines the feature vector rendering processing stages.
	/// This is useful to order both the pipeline (preprocessors and modifiers) and the extensions that uses the pipeline.
	/// </summary>
	/// <remarks>
	/// This enumeration's comparison uses the definition order.
	/// </remarks>
	public enum FeatureProcessingStage
	{
		/// <summary>
		/// The pre process stage.
		/// </summary>
		PreProcess,

		/// <summary>
		/// The process stage. You should rely on this mode when you don't need to performs great changes.
		/// </summary>
		Process,

		/// <summary>
		/// The post process stage. You should really rely only on the GameObject granularity at this stage.
		/// </summary>
		PostProcess
	}

	/// <summary>
	/// Describe different types of meshes extruding/not extruded available.
	/// </summary>
	public enum ExtrusionType
	{
		/// <summary>
		/// No extrusion.
		/// </summary>
		[Description("No extrusion.")]
		None,
		/// <summary>
		/// Extrude features using property value.
		/// </summary>
		[Description("Extrude features using the property value.")]
		PropertyHeight,
		/// <summary>
		/// Extrude features using vector feature property "min_height".
		/// Sets height based on property's minimum height, if height isn't uniform. Results in flat tops.
		/// </summary>
		[Description("Extrude features using the property value. Sets height based on property's minimum height, if height isn't uniform. Results in flat tops.")]
		MinHeight,
		/// <summary>
		/// Extrude features using property "max_height".
		/// Sets height based on property's maximum height, if height isn't uniform. Results in flat tops.
		/// </summary>
		[Description("Extrude features using the property value. Sets height based on property's maximum height, if height isn't uniform. Results in flat tops.")]
		MaxHeight,
		/// <summary>
		/// Extrude features using the user defined range.
		/// </summary>
		[Description("Extrude features using the property value. Values are clamped in to min and max values if they are lower or greater than min,max values respectively.")]
		RangeHeight,
		/// <summary>
		/// Extrude all features using the fixed value.
		/// </summary>
		[Description("Extrude all features using the fixed value.")]
		AbsoluteHeight,
	}

	/// <summary>
	/// Describe different types of mesh geometry for extrusion.
	/// </summary>
	public enum ExtrusionGeometryType
	{
		/// <summary>
		/// Extrudes both roof and side wall geometry of the vector feature.
		/// </summary>
		[Description("Extrudes both roof and side wall geometry of the vector feature.")]
		RoofAndSide,
		/// <summary>
		/// Extrudes only roof geometry of the vector feature.
		/// </summary>
		[Description("Extrudes only roof geometry of the vector feature.")]
		RoofOnly,
		/// <summary>
		/// Extrudes only side wall geometry of the vector feature.
		/// </summary>
		[Description("Extrudes only side wall geometry of the vector feature.")]
		SideOnly
	}
}
