SHADERTEXT
vertexshader:
void main()
{
	gl_Position = ftransform();
}
fragmentshader:
void main()
{
	gl_FragColor = vec4(1.0);
}
