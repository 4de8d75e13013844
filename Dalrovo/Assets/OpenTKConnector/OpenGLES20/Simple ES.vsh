// Board coordinates to clip space; the texture coordinates pass through to the fragment shader.
attribute vec2 position;
attribute vec2 textureCoordinates;

uniform mat4 modelViewProjectionMatrix;

varying vec2 vTextureCoordinates;

void main()
{
    vTextureCoordinates = textureCoordinates;
    gl_Position = modelViewProjectionMatrix * vec4(position, 0.0, 1.0);
}
