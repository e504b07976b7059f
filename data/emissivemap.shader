SHADERTEXT
vertexshader:
void main()
{
	gl_TexCoord[0] = gl_MultiTexCoord0;
	gl_Position = ftransform();
}
fragmentshader:
uniform sampler2D EmissiveMap;
void main()
{
	gl_FragColor = texture2D(EmissiveMap, gl_TexCoord[0].st);
}
